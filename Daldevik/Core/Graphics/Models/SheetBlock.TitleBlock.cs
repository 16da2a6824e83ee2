/*
 * Measures a title block on a sheet and converts its extent into window pixel coordinates. The
 * constructor calls GetBoundingBox once. It opens the block's family and collects visible boxes
 * through GetBoxes, which recurses into nested families and resizes text to its measured size. It
 * then widens the result by any sheet-owned curves that lie outside it. Update can be called
 * afterwards to map the block's top-left corner and size into Left, Top, ScaledWidth and
 * ScaledHeight, using the ratio of window pixels to view units. Settings.Instance flags decide
 * whether outer borders, text notes and labels are measured.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Daldevik.Core;
using Daldevik.Core.Mvvm.Models;
using RvtApiEx;
using Daldevik.Rvt.APIUtility.Extension;
using RvtApiEx.Extension;
using Daldevik.Utility;
using Document = Autodesk.Revit.DB.Document;
using Settings = Daldevik.Core.Mvvm.Models.Settings;

using Point = System.Windows.Point;
using TextElement = Autodesk.Revit.DB.TextElement;

namespace Daldevik.Core.Graphics.Models
{
    public partial class SheetBlock
    {
        public SheetBlock(FamilyInstance _titleBlock)
        {
            TitleBlock = _titleBlock;
            // Runs in the constructor so Bbx is set before any Update; it edits the family
            // document, so an exception there propagates out of construction.
            GetBoundingBox();
        }
        public FamilyInstance TitleBlock { get;  }
        

        /// <summary>
        /// Pixel offsets of the block's top-left corner from the view window's top-left, set by
        /// Update.
        /// </summary>
        public float Left;
        public float Top;
        public BoundingBoxXYZ Bbx; 
        /// <summary>
        /// Block size in pixels, set by Update from the box returned by UpdateBoundingBox.
        /// </summary>
        public double ScaledWidth { get; set; }
        public double ScaledHeight { get; set; }

        public float ZoomValue = 1;

        public void Update()
        {
            var view = RvtApi.UiDoc.ActiveGraphicalView.GetUiView();
            // Leaves all four outputs unchanged when the active graphical view has no UI view.
            if (view == null)
                return;

            var rect = view.GetWindowRectangle();
            var viewBbx = RvtApi.Doc.ActiveView.GetBoundingBox();
            
            // The zoom corners come back in model coordinates; for a non-sheet view they are moved
            // into the view box's local frame and divided by the view scale so they share units
            // with the sheet block.
            var pts = view.GetZoomCorners();
            
            if (!(RvtApi.Doc.ActiveView is ViewSheet))
            {
                pts[0] = viewBbx.Transform.Inverse.OfPoint(pts[0]);
                pts[1] = viewBbx.Transform.Inverse.OfPoint(pts[1]);

                pts[0] = pts[0].Divide(RvtApi.Doc.ActiveView.Scale);
                pts[1] = pts[1].Divide(RvtApi.Doc.ActiveView.Scale);                
            }

            // Takes the first corner's X and the second corner's Y, the left and top edges of the
            // visible area.
            var viewTopLeft = new XYZ((float)pts[0].X, (float)pts[1].Y, 0);
            
            var bbx = UpdateBoundingBox();
            var blockTopLeft = new XYZ(bbx.Min.X, bbx.Max.Y, 0);
 
            // Pixels per unit on each axis. Example: a window 1000 px wide showing 2.0 units gives
            // xRatio 500, so a block starting 0.5 units right of the view's left edge gets Left =
            // 250.
            var xRatio = (float)System.Math.Abs((rect.Right - rect.Left) / pts[1].Subtract(pts[0]).X);
            var yRatio = (float)System.Math.Abs((rect.Bottom - rect.Top) / pts[1].Subtract(pts[0]).Y);

            Left = (float)(xRatio * (blockTopLeft.Subtract(viewTopLeft).X));
            // Y is negated because sheet Y grows upward while window rows grow downward, so a
            // block top 0.2 units below the view top gives a positive Top.
            Top = (float)(yRatio * -(blockTopLeft.Subtract(viewTopLeft).Y));

            ScaledWidth = xRatio * bbx.Width();
            ScaledHeight = yRatio * bbx.Height();
        }
           
        /// <summary>
        /// Filled by GetOuterBorderIds only when Settings.Instance.SkipOuterBorder is set.
        /// </summary>
        List<ElementId> _borderIds = new List<ElementId>();
        public List<Issue> Annotations = new List<Issue>();
        /// <summary>
        /// Merges the boxes from GetBoxes into Bbx and closes the family without saving, even if
        /// measuring throws; curve elements drawn on the owning sheet then extend Bbx outward where
        /// they lie beyond the block.
        /// </summary>
        private BoundingBoxXYZ GetBoundingBox()
        {     
            ViewSheet viewSheet = TitleBlock.Document.GetElement(TitleBlock.OwnerViewId) as ViewSheet;
            var famDoc = RvtApi.Doc.EditFamily(TitleBlock.Symbol.Family);
            try
            {
                if (Settings.Instance.SkipOuterBorder)
                    GetOuterBorderIds(famDoc, _borderIds);

                var boxes = GetBoxes(famDoc);
                Bbx = boxes.Merge();
            }
            finally
            {
                famDoc.Close(false);
            }

            // Any failure here, including a null viewSheet when the owner view is not a sheet, is
            // logged as a warning and Bbx keeps the family-only box.
            try
            {
                var curves = new FilteredElementCollector(viewSheet.Document, viewSheet.Id)
                    .OwnedByView(viewSheet.Id)
                    .OfClass(typeof(CurveElement))
                    .WhereElementIsNotElementType()
                    .ToElements();

                if (curves.Count > 0)
                {
                    
                    var bbxes = new List<BoundingBoxXYZ>();
                    // The comparison box comes from UpdateBoundingBox, not directly from Bbx.
                    var newBbx = UpdateBoundingBox();
                    
                    foreach (var curve in curves)
                    {
                        bbxes.Add(curve.get_BoundingBox(viewSheet));
                    }

                    var curvesBBox = bbxes.Merge();

                    var minOff = XYZ.Zero;
                    var maxOff = XYZ.Zero;

                    // The offset is taken only along an axis where some curve lies outside the
                    // block; otherwise it stays zero and that side keeps its place.
                    if (curvesBBox.Min.X < newBbx.Min.X || curvesBBox.Min.Y < newBbx.Min.Y)
                    {
                        // Example: block Min (0, 0) and curves Min (-0.1, 0.2) give minOff (-0.1,
                        // 0); taking the minimum against zero keeps a curve lying inside on one
                        // axis from shrinking that axis.
                        minOff = new XYZ(System.Math.Min(curvesBBox.Min.X - newBbx.Min.X, 0), System.Math.Min(curvesBBox.Min.Y - newBbx.Min.Y, 0), 0);
                    }

                    if (curvesBBox.Max.X > newBbx.Max.X || curvesBBox.Max.Y > newBbx.Max.Y)
                    {
                        maxOff = new XYZ(System.Math.Max(curvesBBox.Max.X - newBbx.Max.X, 0), System.Math.Max(curvesBBox.Max.Y - newBbx.Max.Y, 0), 0);
                    }

                    // Bbx is changed in place, so the widened box is what GetBoundingBox returns
                    // and what later code reads.
                    Bbx.Min += minOff;
                    Bbx.Max += maxOff;
                }
            }
            catch (Exception e)
            {
                Log.LogException(e, Severity.Warning, "Couldn't open Block family", DebugLog.Release);
            }

            return Bbx;
        }

        /// <summary>
        /// Collects boxes for every non-type element in the family's first sheet view and expands
        /// groups into their members. Nested family instances are measured by opening their own
        /// family and calling GetBoxes again.
        /// </summary>
        private List<BoundingBoxXYZ> GetBoxes(Document famDoc)
        {
            var excBoundBoxIds = new List<ElementId>();
            var boxes = new List<BoundingBoxXYZ>();
            // If the family contains no ViewSheet, famDocViewSheet is null and the collector below
            // throws.
            ViewSheet famDocViewSheet = new FilteredElementCollector(famDoc).OfClass(typeof(ViewSheet)).FirstElement() as ViewSheet;

            var ids = new FilteredElementCollector(famDoc, famDocViewSheet.Id)
              .WhereElementIsNotElementType()
              .ToElementIds();
            
            foreach (var eltId in ids)
            {
                var elementIds = new List<ElementId>();
                Element element = famDoc.GetElement(eltId);
                Group group = element as Group;
                if (group != null)
                {
                    // A group contributes its members' boxes instead of its own.
                    elementIds.AddRange(group.GetMemberIds());
                }
                else
                {
                    elementIds.Add(eltId);
                }

                foreach (ElementId el in elementIds)
                {

                    BoundingBoxXYZ elemBox = null;
                    element = famDoc.GetElement(el);
                    FamilyInstance nested = element as FamilyInstance;

                    //titleblock case
                    if(nested != null)
                    {
                        using (var nestedFamDoc = famDoc.EditFamily(nested.Symbol.Family))
                        {
                            var nestedBoxes = GetBoxes(nestedFamDoc);
                            nestedFamDoc.Close(false);
                            
                            if( nestedBoxes.Any() )
                            {                                
                                var nestedBbx = nestedBoxes.Merge();
                                // A merged box with zero extent is dropped rather than placed at
                                // the instance's origin.
                                if (nestedBbx.Min.DistanceTo(nestedBbx.Max) > 0)
                                {                                    
                                    var nestedBbxTransform = nested.GetTotalTransform();
                                    
                                    // The nested box's two corners are mapped into the host
                                    // family's coordinates with the instance's total transform.
                                    nestedBbx.Min = nestedBbxTransform.OfPoint(nestedBbx.Min);
                                    nestedBbx.Max = nestedBbxTransform.OfPoint(nestedBbx.Max);
                                    elemBox = nestedBbx;
                                }
                            }
                        }
                    }
                    else if(element is TextNote)
                    {
                        boxes.Add(GetTextNoteVisibleBox(element as TextNote, famDocViewSheet));
                    }
                    else if(element is TextElement)
                    {
                        elemBox = GetTextElementVisibleBox(element as TextElement, famDocViewSheet);
                    }
                    else if(element is DetailCurve)
                    {
                        elemBox = GetCurveVisibleBox(element as DetailCurve, famDocViewSheet);
                    }
                    else
                    {
                        // Other elements count if they carry the legend-visibility parameter with
                        // a nonzero value, or if they lack it and are image instances.
                        Parameter parameter = element.get_Parameter(BuiltInParameter.ANNOTATION_SYMBOL_SHOW_LEGEND_PARAM);
                        if ((parameter == null && !(element is ImageInstance)) ||
                            (parameter != null && parameter.AsInteger() == 0)) continue;

                        if (excBoundBoxIds.Any(o => o.IntegerValue == element.Id.IntegerValue)) continue;
                        elemBox = element.get_BoundingBox(famDocViewSheet);
                    }
                    if (elemBox != null)
                        boxes.Add(elemBox);
                }
            }
        
            return boxes;
        }

        /// <summary>
        /// Replaces the note's bounding box with its measured text size, centred on the old box's
        /// centre, and returns null when SkipTextNotes is set. Example: centre (1, 2), width 0.4
        /// and height 0.1 give Min (0.8, 1.95) and Max (1.2, 2.05).
        /// </summary>
        private BoundingBoxXYZ GetTextNoteVisibleBox(TextNote textNote, ViewSheet famDocViewSheet)
        {
            if (Settings.Instance.SkipTextNotes)
                return null;

            var textSize = textNote.GetTextSize(famDocViewSheet);
            var width = textSize.Width;
            var height = textSize.Height;

            var box = textNote.GetBoundingBox(famDocViewSheet);

            var cg = box.GetCG();
            //offset
            double halfYoff = (height / 2) * 1;
            double newYMax = cg.Y + halfYoff;
            double newYMin = cg.Y - halfYoff;

            double halfXoff = (width / 2.0) * 1;
            double newXMax = cg.X + halfXoff;
            double newXMin = cg.X - halfXoff;

            box.Min = new XYZ(newXMin, newYMin, 0);
            box.Max = new XYZ(newXMax, newYMax, 0);

            return box;
        }

        /// <summary>
        /// First shrinks the box by the type's line offset, then places the measured text size
        /// according to alignment; returns null when SkipLabels is set.
        /// </summary>
        private BoundingBoxXYZ GetTextElementVisibleBox(TextElement textElement, ViewSheet famDocViewSheet)
        {
            if (Settings.Instance.SkipLabels)
                return null;

            var textSize = textElement.GetTextSize(famDocViewSheet);

            var width = textSize.Width;
            var height = textSize.Height;

            Element elemType = textElement.Document.GetElement( textElement.GetTypeId());
            // Falls back to 0 when the type or the parameter is missing, which leaves the box
            // unshrunk.
            double offset = elemType?.get_Parameter(BuiltInParameter.LINE_OFFSET_DIR_PARAM)?.AsDouble() ?? default(double);

            var box = textElement.get_BoundingBox(famDocViewSheet);

            var boxSize = box.Max - box.Min;
            // Both corners move the offset distance along the unit diagonal. Example: box
            // (0,0)-(3,4), unit diagonal (0.6, 0.8) and offset 0.5 give Min (0.3, 0.4) and Max
            // (2.7, 3.6).
            boxSize = boxSize.Normalize();

            box.Min = box.Min + (boxSize * offset);
            box.Max = box.Max - (boxSize * offset);

            var cg = box.GetCG();

            //offset
            double halfYoff = (height / 2);
            double newYMax = cg.Y + halfYoff;
            double newYMin = cg.Y - halfYoff;

            double halfXoff = (width / 2.0);
            double newXMax = cg.X + halfXoff;
            double newXMin = cg.X - halfXoff;
    
            // Left-aligned text starts at the box's left edge and right-aligned text ends at its
            // right edge; other alignments stay centred.
            if (textElement.HorizontalAlignment == HorizontalTextAlignment.Left)
            {
                newXMin = box.Min.X;
                newXMax = newXMin + width;
            }

            if (textElement.HorizontalAlignment == HorizontalTextAlignment.Right)
            {
                newXMin = box.Max.X - width;
                newXMax = newXMin + width;
            }

            // Top alignment spans a full text height above and below the centre, so the box is
            // twice the text height.
            if (textElement.VerticalAlignment == VerticalTextAlignment.Top)
            {
                newYMax = cg.Y + height;
                newYMin = cg.Y - height;
            }

            // Z is flattened to 0 because only sheet X and Y are used.
            box.Min = new XYZ(newXMin, newYMin, 0);
            box.Max = new XYZ(newXMax, newYMax, 0);

            return box;
        }
    }
}
