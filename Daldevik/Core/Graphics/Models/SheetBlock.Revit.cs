using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RvtApiEx.Extension;
using Document = Autodesk.Revit.DB.Document;
using Settings = Daldevik.Core.Mvvm.Models.Settings;

namespace Daldevik.Core.Graphics.Models
{
    public partial class SheetBlock
    {
        /// <summary>
        /// The family document whose curve ids are in _borderIds; ids of nested families may repeat
        /// them.
        /// </summary>
        Document _borderDoc;

        /// <summary>
        /// The title block's box on the sheet as it stands now: Bbx, measured in the family, placed
        /// by the instance's current transform (all four corners, so a rotated block still gives
        /// Min below Max).
        /// </summary>
        public BoundingBoxXYZ UpdateBoundingBox()
        {
            var transform = TitleBlock.GetTotalTransform();
            var corners = new[]
            {
                new XYZ(Bbx.Min.X, Bbx.Min.Y, 0), new XYZ(Bbx.Max.X, Bbx.Min.Y, 0),
                new XYZ(Bbx.Min.X, Bbx.Max.Y, 0), new XYZ(Bbx.Max.X, Bbx.Max.Y, 0)
            };
            return corners.Select(o =>
            {
                var p = transform.OfPoint(o);
                return new BoundingBoxXYZ { Min = p, Max = p };
            }).Merge();
        }

        /// <summary>
        /// Adds the lines of the family sheet's outer border: those lying along a side of the box
        /// around all its lines (the trim frame, which the PDF crop leaves out).
        /// </summary>
        private void GetOuterBorderIds(Document famDoc, List<ElementId> ids)
        {
            const double tolerance = 1e-6;
            _borderDoc = famDoc;
            var sheet = new FilteredElementCollector(famDoc).OfClass(typeof(ViewSheet)).FirstElement() as ViewSheet;
            if (sheet == null)
                return;

            var curves = new FilteredElementCollector(famDoc, sheet.Id).OfClass(typeof(CurveElement)).OfType<DetailCurve>()
                .Select(o => new { o.Id, Box = o.get_BoundingBox(sheet) })
                .Where(o => o.Box != null).ToList();
            if (!curves.Any())
                return;

            var outer = curves.Select(o => o.Box).Merge();
            foreach (var curve in curves)
            {
                bool alongX = System.Math.Abs(curve.Box.Max.Y - curve.Box.Min.Y) < tolerance &&
                    (System.Math.Abs(curve.Box.Min.Y - outer.Min.Y) < tolerance || System.Math.Abs(curve.Box.Min.Y - outer.Max.Y) < tolerance);
                bool alongY = System.Math.Abs(curve.Box.Max.X - curve.Box.Min.X) < tolerance &&
                    (System.Math.Abs(curve.Box.Min.X - outer.Min.X) < tolerance || System.Math.Abs(curve.Box.Min.X - outer.Max.X) < tolerance);
                if (alongX || alongY)
                    ids.Add(curve.Id);
            }
        }

        /// <summary>
        /// The counterpart of GetTextNoteVisibleBox for lines: the line's box on the family sheet,
        /// flattened to Z 0, or null for an outer border line when those are skipped.
        /// </summary>
        private BoundingBoxXYZ GetCurveVisibleBox(DetailCurve detailCurve, ViewSheet famDocViewSheet)
        {
            if (Settings.Instance.SkipOuterBorder && detailCurve.Document.Equals(_borderDoc) && _borderIds.Contains(detailCurve.Id))
                return null;

            var box = detailCurve.get_BoundingBox(famDocViewSheet);
            if (box == null)
                return null;
            return new BoundingBoxXYZ { Min = new XYZ(box.Min.X, box.Min.Y, 0), Max = new XYZ(box.Max.X, box.Max.Y, 0) };
        }
    }
}
