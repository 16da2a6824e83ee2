/*
 * Shows a PDF markup on the active AutoCAD layout as a highlighted transient graphic, not a
 * database entity. Each successful Draw adds one entry pairing the drawable with the id of the
 * layout current at that moment. Erase and Zoom use those ids to act only on entries whose layout
 * belongs to the current drawing.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Daldevik.Core.Graphics;
using Daldevik.Core.Mvvm.ViewModels;
using Daldevik.Core.Services.API;
using Daldevik.Utility.Mvvm;
using Daldevik.Utility.Mvvm.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Daldevik.Acad.Core.API
{
    public class AcadDaldevikMarkup : DaldevikMarkup
    {

        #region MEMBERS
        /// <summary>
        /// Drawn transients, each with the layout id it was shown on; ObjectId.Null marks an entry
        /// still waiting on its AddTransient result.
        /// </summary>
        List<Tuple<Drawable, ObjectId>> _transientEntities;
        #endregion

        #region CONSTRUCTORS
        protected AcadDaldevikMarkup(int pdfMarkupId) : base(pdfMarkupId)
        {
            _transientEntities = new List<Tuple<Drawable, ObjectId>>();
        }

        internal static AcadDaldevikMarkup CreateObject(int pdfMarkupId)
        {
            return new AcadDaldevikMarkup(pdfMarkupId);
        }
        #endregion

        #region METHODS

        /// <summary>
        /// Displays the PDF Markup on the active layout
        /// </summary>
        public override bool Draw()
        {
            if (!base.Draw())
                return false;

            // The transient is anchored at the markup's top-left corner in platform coordinates,
            // with a scaled width vector along X and a negative height vector pointing down.
            // Example: box (0,0)-(200,100) at scale 1 gives corner (0,100) and vectors (200,0,0)
            // and (0,-100,0).
            Point p = Parent.Parent.ToPlatformPoint(new Point(BoundingBox.MinPoint.X, BoundingBox.MaxPoint.Y));
            Point3d insertionPoint = new Point3d(new Plane(), new Point2d(p.X, p.Y));
            _transientEntities.Add(new Tuple<Drawable, ObjectId>(new AcadDaldevikTransient(insertionPoint,
                                                            new Vector3d(Parent.Parent.Scale.ScaleX * (BoundingBox.MaxPoint.X - BoundingBox.MinPoint.X), 0, 0),
                                                            new Vector3d(0, Parent.Parent.Scale.ScaleY * (BoundingBox.MinPoint.Y - BoundingBox.MaxPoint.Y), 0),
                                                            RenderedAnnotation), ObjectId.Null));

            // Only on success is the entry tagged with the current layout id and IsDrawn set. A
            // failed entry is dropped, so it cannot keep the markup counted as drawn.
            if (TransientManager.CurrentTransientManager.AddTransient(_transientEntities[_transientEntities.Count - 1].Item1, TransientDrawingMode.Highlight, 0, new IntegerCollection()))
            {
                _transientEntities[_transientEntities.Count - 1] = new Tuple<Drawable, ObjectId>(_transientEntities[_transientEntities.Count - 1].Item1, (ObjectId)Parent.Parent.Platform.CurrentLayoutId);
                IsDrawn = true;
            }
            else
                _transientEntities.RemoveAt(_transientEntities.Count - 1);
            return IsDrawn;
        }

        /// <summary>
        /// Removes the PDF annotation from the CAD platform 
        /// </summary>
        public override bool Erase()
        {
            // Returns false without erasing when nothing is drawn, no transient manager exists, or
            // the base erase fails.
            if (!IsDrawn || TransientManager.CurrentTransientManager == null)
                return false;

            if (!base.Erase())
                return false;

            int removed = 0;
            // The index advances only when an entry is kept, since RemoveAt shifts the next entry
            // into slot i. Entries on the current database are dropped even when EraseTransient
            // fails.
            for (int i = 0; i < _transientEntities.Count;)
            {
                if (_transientEntities[i].Item2.IsValid && !_transientEntities[i].Item2.IsErased && _transientEntities[i].Item2.Database == AcadInternals.CurrentDb)
                {
                    if (TransientManager.CurrentTransientManager.EraseTransient(_transientEntities[i].Item1, new IntegerCollection()))
                    {
                        removed++;
                    }
                    _transientEntities.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
            // Entries left for other drawings keep the markup flagged as drawn. The result is true
            // only if at least one transient was actually erased.
            if (_transientEntities.Count != 0)
                IsDrawn = true;

            return (removed > 0);
        }


        /// <summary>
        /// Zooms to the PDF annotation if exists on current Layout
        /// </summary>
        public override bool Zoom()
        {
            // Counts entries drawn on a layout of the current database; with none, the base zoom
            // is skipped.
            int nItems = 0;
            for (int i = 0; i < _transientEntities.Count; i++)
            {
                if (_transientEntities[i].Item2.IsValid && !_transientEntities[i].Item2.IsErased && _transientEntities[i].Item2.Database == AcadInternals.CurrentDb)
                {
                    nItems++;
                }
            }
            if (nItems == 0)
                return false;

            return base.Zoom();
        }

        #endregion
    }
}
