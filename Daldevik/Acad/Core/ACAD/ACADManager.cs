/*
 * Shows an issue's markup image over its matching AutoCAD sheet as a transient graphic and zooms
 * the view onto it. Draw first takes the layout id cached on the PdfPage, or searches for it, and
 * opens or activates the drawing. It then switches to that layout in paper space, maps the issue
 * bounds from PDF image coordinates into the title-block frame, and adds the image to the
 * transient manager. A static list, shared by all instances, pairs each drawable with its layout
 * id. Erase uses that list to remove only graphics belonging to the current database. A one-shot
 * layout-switch handler erases too, except while IsLocked marks an internal document switch.
 */
using Daldevik.Acad.Core.ACAD;
using Daldevik.Acad.Core.API;
using Daldevik.Core.Mvvm.ModelViews;
using Daldevik.Core.Mvvm.Models;
using Daldevik.Core.Mvvm.Views.Component;
using Daldevik.Utility.Extensions;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Runtime;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Automation;

using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using AcdbPoint3d = Autodesk.AutoCAD.Geometry.Point3d;
using Exception = System.Exception;
using GdiImage = System.Drawing.Image;
using GdiPoint = System.Drawing.Point;
using Log = Daldevik.Utility.Log;
using MediaColor = System.Windows.Media.Color;
using MediaPoint = System.Windows.Point;
using MediaVector = System.Windows.Vector;
using WindowsRect = System.Windows.Rect;

namespace Daldevik.Acad.Core.ACAD
{
    /// <summary>
    /// Each instance holds one IssueModel, but the transient list and IsLocked are static, so
    /// erasing through any instance also removes graphics drawn through other instances.
    /// </summary>
    public class ACADManager
    {
        /// <summary>
        /// Stops erasing when document switching
        /// </summary>
        public static bool IsLocked = false;

        /// <summary>
        ///  Stores Acad Transient Entities
        /// </summary>
        private static List<Tuple<Drawable, ObjectId>> _transientEntities = new List<Tuple<Drawable, ObjectId>>();

        /// <summary>
        /// Assigned by MyPlugin.Initialize from the synchronization context current when the plugin
        /// loads.
        /// </summary>
        public static SynchronizationContext Context;


        /// <summary>
        /// Applies default windows handle in main thread
        /// </summary>
        public static IntPtr MainWindowHandle { get => Application.MainWindow.Handle; }

        /// <summary>
        /// Null when built with the parameterless constructor; Draw, Zoom, ToAcadCoordinates and
        /// DisplayMarkup dereference it and need it set.
        /// </summary>
        public IssueModelView IssueModel { get; set; }

        #region Properties

        /// <summary>
        /// Re-read on every access so it follows document switches; null when no drawing is open.
        /// </summary>
        private Document Doc => Application.DocumentManager.MdiActiveDocument;

        #endregion

        #region Public Methods

        /// <summary>
        /// Default constructor with dwg view model
        /// </summary>
        /// <param name="issueViewModelModel"></param>
        public ACADManager(IssueModelView issueViewModelModel)
        {
            IssueModel = issueViewModelModel;
        }

        /// <summary>
        /// For calls that need no issue, such as copying the current sheet title.
        /// </summary>
        public ACADManager() : this(null)
        {
        }

        /// <summary>
        /// Get current absolute view name
        /// </summary>
        /// <returns></returns>
        public string GetCurrentViewName()
        {
            // TileMode 0 means a layout tab is active; the model tab gives an empty string.
            if (IsCurrentLayoutPaperSpace())
                return LayoutManager.Current.CurrentLayout;
            return string.Empty;
        }

        /// <summary>
        /// Get current sheet name
        /// </summary>
        /// <returns></returns>
        public string CopyCurrentViewSheetName()
        {
            if ((short)Application.GetSystemVariable("TileMode") == 0)
                return LayoutManager.Current.CurrentLayout;
            return string.Empty;
        }

        public bool IsCurrentLayoutPaperSpace()
        {
            // AutoCAD returns TileMode boxed as a short, so it must be unboxed as short; unboxing
            // straight to int would throw InvalidCastException.
            return (short)Application.GetSystemVariable("TileMode") == 0 ? true : false;
        }

        #region Get

        public string GetAdUsername()
        {
            try
            {
                if (Doc != null)
                {
                    // WhoHasInfo reports the user holding the drawing file's lock; "Default" is
                    // returned when there is no document or the query throws.
                    WhoHasInfo info = Application.GetWhoHasInfo(Doc.Name);
                    return info.UserName;
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex);
            }

            return "Default";
        }

        /// <summary>
        /// Show the markup including annonymous views
        /// </summary>
        public void ShowMarkup()
        {
            // Zoom runs after Draw because Draw may activate another document and switch layouts,
            // and Zoom acts on the then-current document's view.
            Draw();

            Zoom();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Subscribing twice would run the handler twice; removing a handler that is not attached
        /// does nothing.
        /// </summary>
        public void SetLayoutSwitchEvent(bool add)
        {
            if (add)
                LayoutManager.Current.LayoutSwitched += Current_LayoutSwitched;
            else
                LayoutManager.Current.LayoutSwitched -= Current_LayoutSwitched;
        }

        private void Current_LayoutSwitched(object sender, LayoutEventArgs e)
        {
            try
            {
                //Ignore erasing for all internal document operations.
                //If these operations are not ignored, than resources that are internall handled by Daldevik,
                //will be erased once these operations have been complited.
                if (IsLocked)
                    return;

                // The handler detaches itself first, so only the first user layout switch erases;
                // GetOrOpenDocument attaches it again.
                LayoutManager.Current.LayoutSwitched -= Current_LayoutSwitched;

                Erase();
            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Critical);
            }
        }

        #endregion

        /// <summary>
        /// Set paper environment mode
        /// </summary>
        public void SetModelToPaperMode()
        {
            // This is used to check whether the document is in Model Space or not
            short origCvport = (short)Application.GetSystemVariable("CVPORT");

            // This is used to check whether the document layout is active or not
            short origTileMode = (short)Application.GetSystemVariable("TileMode");

            try
            {
                // The lock is needed because these changes can come from the palette, in session
                // context.
                using (Doc.LockDocument())
                {
                    if (origTileMode == 0)
                    {
                        // On a layout tab only a CVPORT value of exactly 3 triggers the switch to
                        // paper space.
                        if (origCvport == 3)
                        {
                            Doc.Editor.SwitchToPaperSpace();
                        }
                    }
                    else
                    {
                        // Only set to mode (0) if  switching to paper mode and not already in paper mode
                        if (origTileMode == 1 && origCvport != 1)
                        {
                            // In the model tab, setting TileMode to 0 activates a layout; this is
                            // skipped when CVPORT is 1.
                            Application.SetSystemVariable("TileMode", 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex);
            }
        }

        /// <summary>
        /// Screenshot editor region
        /// </summary>
        /// <returns></returns>
        public Bitmap CaptureView()
        {
            // Walks every UI Automation descendant of the main window, which can be slow for large
            // window trees.
            var children = AutomationElement.FromHandle(ACADManager.MainWindowHandle).FindAll(TreeScope.Descendants, System.Windows.Automation.Condition.TrueCondition).Cast<AutomationElement>();

            AutomationElement elem = null;
            foreach (AutomationElement elm in children)
            {
                var winName = elm.GetCurrentPropertyValue(System.Windows.Automation.AutomationElement.NameProperty, true) as string;
                // Matches on the drawing's file name without its folder, e.g. "plans\A-101.dwg" is
                // compared as "A-101.dwg"; the first match wins.
                if (winName == Path.GetFileName(Doc.Name))
                {
                    elem = elm;
                    break;
                }
            }

            // Returns null when no element carries the drawing's name.
            if (elem == null)
                return null;

            // The bounding rectangle is in screen pixels, truncated to int; the caller owns the
            // returned bitmap.
            Bitmap bmp = new Bitmap((int)elem.Current.BoundingRectangle.Width, (int)elem.Current.BoundingRectangle.Height);
            using (var g = Graphics.FromImage(bmp))
            {
                // Copies pixels from the screen, so anything overlapping the drawing window is
                // captured as well.
                g.CopyFromScreen(new GdiPoint((int)elem.Current.BoundingRectangle.Left, (int)elem.Current.BoundingRectangle.Top), GdiPoint.Empty, new System.Drawing.Size((int)elem.Current.BoundingRectangle.Width, (int)elem.Current.BoundingRectangle.Height));
            }
            return bmp;
        }

        /// <summary>
        /// Converts pdf coordination system into acad coordination system
        /// </summary>
        /// <param name="pdfPoint"></param>
        /// <returns></returns>
        public MediaPoint ToAcadCoordinates(MediaPoint pdfPoint, MediaPoint scale)
        {
            // Transfer exported markup coordinates from image coordinates
            // into acad coordinates (considering scaling)  

            PdfPage pageModel = IssueModel.IssueData.PageModel;

            // Shifts by the PDF bounding-box origin, scales, then offsets by the title block's
            // lower-left corner; e.g. point (150,200), Bbx left 50 and top 100, scale (2,2), title
            // block Left 10 and Bottom 20 give (210,220).
            return new MediaPoint(
                (pdfPoint.X - pageModel.Bbx.left) * scale.X + pageModel.TitleBlockModel.Bounds.Left,
                (pdfPoint.Y - pageModel.Bbx.top) * scale.Y + pageModel.TitleBlockModel.Bounds.Bottom);
        }

        /// <summary>
        /// Draws self inside a Autocad transient image holder
        /// </summary>
        public void Draw()
        {
            // Requires IssueModel with IssueData.PageModel set.
            var pageModel = IssueModel.IssueData.PageModel;

            //Cache layout ID for repeative calls
            ObjectId id = pageModel.LayoutId;
            // A cached id is dropped if it is no longer valid, or, when LookInSheetSets is on, if
            // its database's file differs from the page's FilePath.
            if (ObjectId.Null != id)
            {
                //Valid cached layout ID
                if (!id.IsValid)
                {
                    id = ObjectId.Null;
                }

                // Secondary search if sheet sets was not searched through.
                else if (!string.IsNullOrEmpty(pageModel.FilePath) &&
                    Settings.Instance.LookInSheetSets &&
                    !pageModel.FilePath.Equals(id.Database.OriginalFileName))
                {
                    // File does not match drawing/sheet-set.
                    id = ObjectId.Null;
                }
            }

            //Ensure correct document file path
            GetOrOpenDocument(pageModel);

            // The search runs only after GetOrOpenDocument, so the target drawing is already
            // active, and the result is written back to the page's cache.
            if (ObjectId.Null == id)
            {
                //Invalid cached layout id (Search for layout)
                id = pageModel.LayoutId = pageModel.GetLayoutId();
            }

            // SetCurrentSheet returns without switching if the id is invalid or erased.
            SetCurrentSheet(id);

            SetModelToPaperMode();

            var sheetBlock = pageModel.Platform_GetSheetBlock();

            var bound = IssueModel.Bound;

            var scale = IssueModel.IssueData.PageModel.GetScale();
            // The image origin is the bound's bottom-left corner in drawing units; e.g. Width 100,
            // Height 40 and scale (2,2) give U (200,0,0) and V (0,-80,0).
            var minPoint = bound.BottomLeft;
            MediaPoint acadMin = ToAcadCoordinates(minPoint, scale);

            // Create image consisting of entities
            AcadDaldevikTransient img = new AcadDaldevikTransient(
                new AcdbPoint3d(new Plane(), new Point2d(acadMin.X, acadMin.Y)),
                new Vector3d(scale.X * bound.Width, 0.0, 0.0),
                new Vector3d(0.0, scale.Y * -bound.Height, 0.0),
                new Bitmap(IssueModel.ImgPath));
            // Transparent if the global blend switch, the issue's blend flag or highlighting is
            // on.
            img.IsTransparent =
                SwitchesViewModel.GetBlendState() ||
                IssueModel.BlendMarkups ||
                IssueModel.IsHighlightMarkup;

            // The entry is stored with a null id first and gets the layout id only when
            // AddTransient succeeds; Erase and Zoom skip entries whose id is invalid.
            _transientEntities.Add(new Tuple<Drawable, ObjectId>(
                img,
                ObjectId.Null));

            if (TransientManager.CurrentTransientManager.AddTransient(
                _transientEntities[_transientEntities.Count - 1].Item1,
                TransientDrawingMode.DirectTopmost,
                0,
                new IntegerCollection()))
            {
                // Tuples are immutable, so the last entry is replaced rather than edited.
                _transientEntities[_transientEntities.Count - 1] = new Tuple<Drawable, ObjectId>(
                _transientEntities[_transientEntities.Count - 1].Item1,
                IssueModel.IssueData.PageModel.LayoutId);
            }
            // Flushing pushes the new transient to the screen at once.
            Utils.FlushGraphics();
        }

        /// <summary>
        /// Always erases the current database's transients first; does nothing more when the page
        /// has no FilePath.
        /// </summary>
        private void GetOrOpenDocument(PdfPage pageModel)
        {
            //Erase drawn cached entities
            Erase();

            if (!string.IsNullOrEmpty(pageModel.FilePath))
            {
                // Detaching the handler and setting IsLocked keeps this activation from triggering
                // Erase; the finally block restores both, even if Open throws, and always leaves
                // the handler attached.
                LayoutManager.Current.LayoutSwitched -= Current_LayoutSwitched;
                Document doc = Application.DocumentManager.Cast<Document>().FirstOrDefault(o => o.Name.EQ(pageModel.FilePath));
                IsLocked = true;
                try
                {
                    if (doc == null)
                        doc = Application.DocumentManager.Open(pageModel.FilePath, false);
                    Application.DocumentManager.MdiActiveDocument = doc;
                }
                finally
                {
                    LayoutManager.Current.LayoutSwitched += Current_LayoutSwitched;
                    IsLocked = false;
                }
            }
        }

        /// <summary>
        /// Switches to layout in sheet
        /// </summary>
        /// <param name="value"></param>
        private void SetCurrentSheet(ObjectId value)
        {
            LayoutManager lm = LayoutManager.Current;
            if (null == lm || value.GetType() != typeof(ObjectId))
                return;

            ObjectId layoutId = value;
            // An invalid or erased id leaves the current layout unchanged.
            if (!layoutId.IsValid || layoutId.IsErased)
                return;


            using (AcadInternals.CurrentDoc.LockDocument())
            {
                lm.SetCurrentLayoutId(layoutId);

                // CVPORT 1 is the paper space viewport; any other value means a viewport is
                // active, so the editor switches back to paper space.
                if ((short)Application.GetSystemVariable("CVPORT") != 1)
                {
                    AcadInternals.CurrentDoc.Editor.SwitchToPaperSpace();
                }
            }
        }

        /// <summary>
        /// Erases all transient graphichs
        /// </summary>
        public void Erase()
        {
            try
            {
                // An empty list still flushes graphics.
                if (_transientEntities.Count == 0)
                {
                    Utils.FlushGraphics();
                    return;
                }

                int erased = 0;

                // The index advances only when an entry is kept, because RemoveAt shifts the next
                // entry into slot i; e.g. [A other drawing, B, C] removes B and C and leaves [A].
                for (int i = 0; i < _transientEntities.Count;)
                {
                    // Entries with a null, invalid or erased id or from another database are kept,
                    // so markup in other open drawings survives.
                    if (!_transientEntities[i].Item2.IsValid ||
                        _transientEntities[i].Item2.IsErased ||
                        _transientEntities[i].Item2.Database != AcadInternals.CurrentDb)
                    {
                        i++;
                        continue;
                    }


                    if (TransientManager.CurrentTransientManager.EraseTransient(_transientEntities[i].Item1, new IntegerCollection()))
                    {
                        erased++;
                    }

                    // Removed whether or not EraseTransient reports success.
                    _transientEntities.RemoveAt(i);
                }
                Utils.FlushGraphics();
            }
            catch (Exception ex)
            {
                Log.LogException(ex);
            }
        }

        /// <summary>
        /// Formatted zooming
        /// </summary>
        public void Zoom()
        {
            //Count all entities belonging to this Acad drawing
            int stats = 0;
            for (int i = 0; i < _transientEntities.Count; i++)
            {
                if (!_transientEntities[i].Item2.IsValid)
                    continue;

                if (_transientEntities[i].Item2.IsErased)
                    continue;

                if (_transientEntities[i].Item2.Database != AcadInternals.CurrentDb)
                    continue;

                stats++;
            }

            var scale = IssueModel.IssueData.PageModel.GetScale();
            MediaPoint min, max;
            // With a positive scale, a WPF Rect's TopLeft has the smaller Y, so min receives the
            // smaller drawing coordinates.
            min = ToAcadCoordinates(IssueModel.Bound.TopLeft, scale);
            max = ToAcadCoordinates(IssueModel.Bound.BottomRight, scale);
            Point2d min2d = new Point2d(min.X, min.Y);
            Point2d max2d = new Point2d(max.X, max.Y);

            UpdateToFriendlyCoordinates(ref min2d, ref max2d);

            using (AcadInternals.CurrentDoc.LockDocument())
            using (ViewTableRecord view = AcadInternals.CurrentDoc.Editor.GetCurrentView())
            {
                // The view centres on the midpoint of the padded box, e.g. min (0,0) and max
                // (100,50) give centre (50,25), height 50 and width 100.
                view.CenterPoint = min2d + ((max2d - min2d) / 2.0);
                view.Height = max2d.Y - min2d.Y;
                view.Width = max2d.X - min2d.X;
                // The document lock is held because the view change may come from the palette.
                AcadInternals.CurrentDoc.Editor.SetCurrentView(view);
            }
        }

        /// <summary>
        /// Make the coordinates more friend-ly to the user
        /// with an addition of 0.5 height / width on either sides
        /// </summary>
        /// <param name="min2d"></param>
        /// <param name="max2d"></param>
        private void UpdateToFriendlyCoordinates(ref Point2d min2d, ref Point2d max2d)
        {
            double formWidth = IssueModel.IssueData.PageModel.TitleBlockModel.Bounds.Width;
            double formHeight = IssueModel.IssueData.PageModel.TitleBlockModel.Bounds.Height;

            // Sets the smallest zoom window to one twelfth of the title block in each direction.
            int amount = 12;
            double lowWidth = formWidth / amount;
            double lowHeight = formHeight / amount;
            // The target size is 1.5 times the markup, at least form/12 and at most the form size;
            // the larger leftover is added on every side, e.g. form 1200x800 and markup 100x40
            // give target 150x66.7, extra 50, window 200x140.
            Vector2d maxLowDiff = (max2d - min2d) * 1.5;
            maxLowDiff = new Vector2d(Math.Max(lowWidth, maxLowDiff.X), Math.Max(lowHeight, maxLowDiff.Y));

            double overflowWidth = formWidth - maxLowDiff.X;
            double overflowHeight = formHeight - maxLowDiff.Y;

            if (overflowWidth < 0)
                maxLowDiff = new Vector2d(maxLowDiff.X + overflowWidth, maxLowDiff.Y);
            if (overflowHeight < 0)
                maxLowDiff = new Vector2d(maxLowDiff.X, maxLowDiff.Y + overflowHeight);

            maxLowDiff = maxLowDiff.Subtract(max2d - min2d);
            double larger = Math.Max(maxLowDiff.X, maxLowDiff.Y);
            Vector2d extra = new Vector2d(larger, larger);

            min2d = min2d - extra;
            max2d = max2d + extra;
        }

        #region Clean

        /// <summary>
        /// Clean dirty resources
        /// </summary>
        public void Clean()
        {
            // Erase clears only transients in the current database.
            Erase();

            // Draw, Zoom and DisplayMarkup need IssueModel set again after Clean.
            IssueModel = null;
        }

        #endregion

        #endregion

        /// <summary>
        /// Respects flexible display logic, `IssueModelView.DisplayMarkup`
        /// </summary>
        internal void DisplayMarkup()
        {
            // A missing sheet neither draws nor erases, so whatever is shown stays.
            if (IssueModel.IssueData.PageModel.IsMissingSheet)
                return;

            if (IssueModel.DisplayMarkup)
                Draw();
            else
                Erase();
        }
    }
}
