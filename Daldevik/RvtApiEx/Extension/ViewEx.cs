/*
 * Extension helpers for Revit views: reading scale, finding a sheet's title block, zooming,
 * matching a view to its open UI window, finding or creating a usable 3D view, classifying view
 * types and capturing the active view as a bitmap. Zoom and CaptureImage both go through
 * GetUiView, which reads the shared RvtApi UI document and, when a view is open in several
 * windows, uses UI Automation on the Revit main window.
 */
using Autodesk.Revit.UI;
using Daldevik;
using Daldevik.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows;
using Daldevik.Utility.Extensions;
using Autodesk.Revit.DB;
using System.Windows.Automation;
using System.Windows.Interop;

namespace RvtApiEx.Extension
{
    public static class ViewEx
    {
        /// <summary>
        /// A Viewport is first resolved to its placed view through ViewId; VIEW_SCALE holds the
        /// scale as an integer, so a 1:50 view returns 50.
        /// </summary>
        public static double GetScale(this Element view)
        {
            if (!(view is View || view is Viewport))
                throw new ArgumentException();

            var vw = view as View;
            if (view is Viewport)
                vw = view.Document.GetElement((view as Viewport).ViewId) as View;

            return vw.get_Parameter(BuiltInParameter.VIEW_SCALE).AsInteger();
        }
        public static FamilyInstance GetCurrentTitleBlock(this ViewSheet vsht)
        {
            // Returns null when the sheet owns no title block or the first one found is not a
            // FamilyInstance.
            return new FilteredElementCollector(vsht.Document, vsht.Id)
                        .OwnedByView(vsht.Id)
                        .OfCategory(BuiltInCategory.OST_TitleBlocks).FirstOrDefault() as FamilyInstance;
        }
        public static void Zoom(this View view, XYZ min, XYZ max, double offset)
        {
            var uiview = view.GetUiView();
            // Does nothing when the view has no open UI window, because GetUiView then returns
            // null.
            uiview?.Zoom(min, max, offset);
        }
        public static void Zoom(this UIView uiview, XYZ min, XYZ max, double offset)
        {
            // Grows the rectangle by offset on every axis: min (0,0,0), max (10,5,0) and offset 1
            // give (-1,-1,-1) to (11,6,1).
            var xyzOff = new XYZ(offset, offset, offset);
            uiview.ZoomAndCenterRectangle(min.Subtract(xyzOff), max.Add(xyzOff));
        }
        public static UIView GetUiView(this View activeView)
        {
            try
            {
                // Integer ids are compared because one view can be open in several UI windows,
                // each with its own UIView.
                var viewList = new List<UIView>();
                foreach (var view in RvtApi.UiDoc.GetOpenUIViews())
                    if (view.ViewId.IntegerValue == activeView.Id.IntegerValue)
                        viewList.Add(view);

                var uiview = viewList.FirstOrDefault();
                // With several windows, the first main-window descendant of this frame class is
                // taken as the active one; the UIView whose window rectangle exactly equals its
                // bounds wins, otherwise the first candidate stays.
                if (viewList.Count > 1)
                {
                    var window = AutomationElement.FromHandle(
                        Process.GetCurrentProcess().MainWindowHandle);
                    var condition = new PropertyCondition(AutomationElement.ClassNameProperty, "AfxFrameOrView140u");
                    var rect = (Rect)window.FindFirst(
                        TreeScope.Descendants, condition).GetCurrentPropertyValue(AutomationElement.BoundingRectangleProperty, true);
                    foreach (var view in viewList)
                    {
                        var viewrectangle = view.GetWindowRectangle();
                        if (viewrectangle.Left == rect.Left &&
                            viewrectangle.Top == rect.Top &&
                            viewrectangle.Right == rect.Right &&
                            viewrectangle.Bottom == rect.Bottom)
                        {
                            uiview = view;
                            break;
                        }
                    }
                }
                return uiview;
            }
            catch (Exception ex)
            {
                // Any failure, including no Automation element being found, is logged and yields
                // null.
                Log.LogException(ex, Severity.Critical, "Undefined Exception", DebugLog.Release);
            }
            return null;
        }
        /// <summary>
        /// Preference order: an open non-perspective 3D view without a section box; then, if
        /// viewname is given, a case-insensitive name match, or a new view with that name; then the
        /// first view passing the exclusion filters; otherwise a new isometric view.
        /// </summary>
        public static View3D GetView3d(string viewname = "")
        {
            //prefer open 3d views
            foreach(var uiview in RvtApi.UiDoc.GetOpenUIViews())
                foreach(var uiview2 in RvtApi.UiDoc.GetOpenUIViews())
                    if (RvtApi.Doc.GetElement(uiview2.ViewId) is View3D && !(RvtApi.Doc.GetElement(uiview2.ViewId) as View3D).IsPerspective)
                    {
                        var view = RvtApi.Doc.GetElement(uiview2.ViewId) as View3D;
                        if (!view.IsSectionBoxActive)
                            return view;
                    }

            // Lazy query, so each later Count, First or FirstOrDefault reruns the collector.
            var view3ds = new FilteredElementCollector(RvtApi.Doc)
                            .OfClass(typeof(View3D)).Cast<View3D>();
            Func<View3D> create3d = () =>
            {
                // First throws if the document has no 3D view family type.
                var viewFamilyType = new FilteredElementCollector(RvtApi.Doc)
                    .WhereElementIsElementType()
                    .OfClass(typeof(ViewFamilyType))
                    .Cast<ViewFamilyType>()
                    .Where(o => o.ViewFamily == ViewFamily.ThreeDimensional).First().Id;
                View3D triD = null;
                // Opens its own transaction only when none is open and the document is editable;
                // otherwise it creates the view directly and regenerates the document.
                if (RvtApi.Doc.IsModifiable== false && RvtApi.Doc.IsReadOnly == false)
                {
                    using (var T = new Transaction(RvtApi.Doc, "Create 3d View"))
                    {
                        T.Start();
                        triD = View3D.CreateIsometric(RvtApi.Doc, viewFamilyType);
                        if (!string.IsNullOrEmpty(viewname)) triD.Name = viewname;
                        T.Commit();
                    }
                }
                else
                {
                    triD = View3D.CreateIsometric(RvtApi.Doc, viewFamilyType);
                    if (!string.IsNullOrEmpty(viewname)) triD.Name = viewname;
                    RvtApi.Doc.Regenerate();
                }
                return triD;
            };

            if (viewname != "")
            {
                var named = view3ds.FirstOrDefault(v => v.Name.ToLower() == viewname.ToLower());
                if (named == null) return create3d();
                else return named;
            }
            //exclude unwanted
            view3ds = view3ds
                .Where(o => !o.IsTemplate)
                .Where(o => !o.IsLocked)
                .Where(o => !o.IsPerspective)
                .Where(o => !o.CropBoxActive)
                .Where(o => !o.IsSectionBoxActive);
            if (view3ds.Count() == 0)
                return create3d();
            return view3ds.First();
        }
        public static bool IsGeometryView(this View vw)
        {
            // Plans, sections, elevations, ceiling plans and 3D views count; every other view type
            // returns false.
            if (vw.ViewType == ViewType.FloorPlan) return true;
            if (vw.ViewType == ViewType.Section) return true;
            if (vw.ViewType == ViewType.Elevation) return true;
            if (vw.ViewType == ViewType.CeilingPlan) return true;
            if (vw.ViewType == ViewType.ThreeD) return true;
            return false;
        }
        public static Bitmap CaptureImage()
        {
            // The Revit window is raised first because CopyFromScreen copies whatever pixels are
            // on screen at those coordinates.
            RvtApi.UcApp.MainWindowHandle.BringWindowToFront();

            var uiview = RvtApi.UiDoc.ActiveGraphicalView.GetUiView();
            var vrect = uiview.GetWindowRectangle();
            var w = vrect.Right - vrect.Left;
            var h = vrect.Bottom - vrect.Top;
            // The bitmap matches the view window's pixel size, and the caller owns and disposes
            // it.
            var screenshot = new Bitmap(w, h);
            using (Graphics graphics = Graphics.FromImage(screenshot))
            {
                graphics.CopyFromScreen(vrect.Left, vrect.Top, 0, 0, new System.Drawing.Size(w, h));
            }
            return screenshot;
        }
    }
}
