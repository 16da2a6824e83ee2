/*
 * Binds a PDF page to the active AutoCAD layout: each AcadDaldevikLayout creates an AutoCAD
 * platform object and links itself as its Parent. The platform finds and switches layouts, zooms
 * the editor, and measures the drawn extents of the layout. The layout box is computed on first
 * read and cached, and computing it checks the page's aspect ratio against the layout's through
 * PdfToLayoutRatio. Calls that change the view or the current layout run under a document lock.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Daldevik.Core.Graphics;
using Daldevik.Core.Services.API;
using ClosedXML;
using ClosedXML.Graphics;
using System;
using System.Windows;

using Autodesk.AutoCAD.Geometry;
using System.Windows.Media;

namespace Daldevik.Acad.Core.API
{
    public partial class AcadDaldevikLayout : DaldevikPage
    {

        #region MEMBERS

        #endregion

        #region CONSTRUCTORS
        /// <summary>
        /// Parent is set right after creation because the platform's ratio code reads
        /// Parent.BoundingBox.
        /// </summary>
        protected AcadDaldevikLayout(int pageNumber) : base(pageNumber)
        {
            Platform = AcadDaldevikPlatform.CreateObject();
            Platform.Parent = this;
        }

        internal static AcadDaldevikLayout CreateObject(int pageNumber)
        {
            return new AcadDaldevikLayout(pageNumber);
        }
        #endregion

        #region METHODS


        #endregion

        #region CLASSES


        public partial class AcadDaldevikPlatform : DaldevikPage.DaldevikPlatform
        {

            #region MEMBERS
            /// <summary>
            /// Cached layout extents; null means not yet computed, so the next read runs
            /// initLayoutData.
            /// </summary>
            DaldevikBoundingBox _layoutBoundingBox;
            #endregion

            #region CONSTRUCTORS
            protected AcadDaldevikPlatform(EPlatform ePlatform) : base(ePlatform) { }

            internal static AcadDaldevikLayout.AcadDaldevikPlatform CreateObject()
            {
                return new AcadDaldevikPlatform(EPlatform.eAutoCAD);
            }
            #endregion

            #region METHODS

            /// <summary>
            /// Returns the layout's ObjectId boxed as object, or null when there is no layout
            /// manager, it holds no layouts, or neither the exact name nor, with PartialFind set,
            /// PartialMatchedLayoutId gives a valid id.
            /// </summary>
            public override object FindLayoutId(string name)
            {
                Autodesk.AutoCAD.DatabaseServices.LayoutManager layoutMgr = Autodesk.AutoCAD.DatabaseServices.LayoutManager.Current;

                if (layoutMgr == null || layoutMgr.LayoutCount == 0) { return null; }

                Autodesk.AutoCAD.DatabaseServices.ObjectId layoutId = layoutMgr.GetLayoutId(name);

                if (!layoutId.IsValid && PartialFind)
                    layoutId = PartialMatchedLayoutId(name);

                if (!layoutId.IsValid)
                    return null;

                return layoutId;
            }

            /// <summary>
            /// The getter returns an empty string instead of an ObjectId when no layout manager
            /// exists; the setter acts only on a boxed ObjectId that is valid and not erased, and
            /// returns silently otherwise.
            /// </summary>
            public override object CurrentLayoutId
            {
                get
                {
                    Autodesk.AutoCAD.DatabaseServices.LayoutManager layoutMgr = Autodesk.AutoCAD.DatabaseServices.LayoutManager.Current;
                    if (layoutMgr == null) { return string.Empty; }

                    return layoutMgr.GetLayoutId(layoutMgr.CurrentLayout);
                }
                set
                {
                    Autodesk.AutoCAD.DatabaseServices.LayoutManager layoutMgr = Autodesk.AutoCAD.DatabaseServices.LayoutManager.Current;

                    if (layoutMgr == null || value == null || value.GetType() != typeof(ObjectId))
                        return;

                    ObjectId layoutId = (ObjectId)value;
                    if (!layoutId.IsValid || layoutId.IsErased)
                        return;

                    // CVPORT is 1 when the paper space viewport is active; any other value means a
                    // viewport on the layout is active, so the editor is switched back to paper
                    // space.
                    using (AcadInternals.CurrentDoc.LockDocument())
                    {
                        layoutMgr.SetCurrentLayoutId(layoutId);
                        var cv = Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("CVPORT");
                        if ((short)cv != 1)
                            AcadInternals.CurrentDoc.Editor.SwitchToPaperSpace();
                    }
                }
            }

            /// <summary>
            /// Reading triggers the one-time extents calculation; setting null through the internal
            /// setter makes the next read recompute it.
            /// </summary>
            public override DaldevikBoundingBox LayoutBoundingBox
            {
                get
                {
                    initLayoutData();
                    return _layoutBoundingBox;
                }
                internal set
                {
                    _layoutBoundingBox = value;
                }
            }
            #endregion


            #region PARENT BINDINGS

            /// <summary>
            /// Compares the height-to-width ratios of the page box and the layout box and returns
            /// how far their quotient is from 1. Example: page 297 by 210 gives 0.7071, layout 400
            /// by 300 gives 0.75, result |1 - 0.7071/0.75| ≈ 0.057.
            /// </summary>
            public override double PdfToLayoutRatio
            {
                get
                {
                    initLayoutData();

                    double pdfRatio = System.Math.Abs(Parent.BoundingBox.MaxPoint.Y - Parent.BoundingBox.MinPoint.Y) / System.Math.Abs(Parent.BoundingBox.MaxPoint.X - Parent.BoundingBox.MinPoint.X);
                    double autoRatio = System.Math.Abs(LayoutBoundingBox.MaxPoint.Y - LayoutBoundingBox.MinPoint.Y) / System.Math.Abs(LayoutBoundingBox.MaxPoint.X - LayoutBoundingBox.MinPoint.X);

                    return System.Math.Abs(1.0 - (System.Math.Abs(pdfRatio) / System.Math.Abs(autoRatio)));
                }
            }

            #endregion

            #region OVERRIDDEN FUNCTIONS
            /// <summary>
            /// Centres the current view on the rectangle and sizes it to match. Example: min (0,0)
            /// and max (420,297) give centre (210,148.5), width 420, height 297.
            /// </summary>
            public override bool ZoomWindow(Point minPt, Point maxPt)
            {
                Autodesk.AutoCAD.Geometry.Point2d min = new Autodesk.AutoCAD.Geometry.Point2d(minPt.X, minPt.Y);
                Autodesk.AutoCAD.Geometry.Point2d max = new Autodesk.AutoCAD.Geometry.Point2d(maxPt.X, maxPt.Y);

                using (AcadInternals.CurrentDoc.LockDocument())
                {
                    using (Autodesk.AutoCAD.DatabaseServices.ViewTableRecord view = AcadInternals.CurrentDoc.Editor.GetCurrentView())
                    {
                        view.CenterPoint = min + ((max - min) / 2.0);
                        view.Height = max.Y - min.Y;
                        view.Width = max.X - min.X;
                        AcadInternals.CurrentDoc.Editor.SetCurrentView(view);
                    }
                }
                return true;
            }

            #endregion

            #region METHODS            

            /// <summary>
            /// Runs only while the cache is null. The cache is filled before PdfToLayoutRatio is
            /// read, so that property's own call here returns at once and does not recurse.
            /// </summary>
            private void initLayoutData()
            {
                if (_layoutBoundingBox != null)
                    return;

                Extents3d boundingExtents;
                string errMsg = string.Empty;

                using (Transaction tr = AcadInternals.CurrentDb.TransactionManager.StartTransaction())
                {
                    // Get a rectangular window that contains the pattern.
                    boundingExtents = AcadInternals.CalcExtentsFromEntities(tr, true, true, out errMsg);
                    tr.Commit();
                }

                _layoutBoundingBox = new DaldevikBoundingBox(new Point(boundingExtents.MinPoint.X, boundingExtents.MinPoint.Y),
                                                               new Point(boundingExtents.MaxPoint.X, boundingExtents.MaxPoint.Y));


                // Above 0.01 the aspect ratios differ by more than one percent; the user is
                // warned, but the computed box is kept.
                if (this.PdfToLayoutRatio > 0.01)
                    System.Windows.MessageBox.Show("Wrong PDF to DWG ratio. Pattern matching not integrated yet!");
            }
            #endregion

        }
        #endregion
    }
}
