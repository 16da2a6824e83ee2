/*
 * Curve helpers: drawing a curve as a detail curve, mapping a sheet-space curve through a viewport
 * into model space, and rebuilding a curve with each defining point passed through Flaten. Each
 * helper returns a new curve or the id of a new element.
 */
namespace RvtApiEx.Extention
{
    using Autodesk.Revit.DB;
    using RvtApiEx.Extension;
    using System;
    using System.Linq;
    public static class Curve_Ex
    {
        /// <summary>
        /// Draws into the given view or, when none is given, the active view of RvtApi.Doc; project
        /// and family documents need different creation objects. Any exception, such as calling
        /// outside an open transaction, is swallowed and InvalidElementId is returned.
        /// </summary>
        public static ElementId Draw(this Curve crv, View view = null)
        {
            var elId = ElementId.InvalidElementId;
            DetailCurve dc = null;
            view = view ?? RvtApi.Doc.ActiveView;
            try
            {
                if (!view.Document.IsFamilyDocument)
                {
                    dc = view.Document.Create.NewDetailCurve(view, crv);
                }
                else
                {
                    dc = view.Document.FamilyCreate.NewDetailCurve(view, crv);
                }
                elId = dc.Id;
            }
            catch (Exception ex)
            {
            }
            return elId;
        }
        public static Curve ToModelSpaceCurve(this Curve sheetSpaceCurve, Viewport vp)
        {
            // Normalized parameters 0, 0.5 and 1 give start, middle and end whatever the curve's
            // raw parameter range.
            XYZ startPoint = sheetSpaceCurve.Evaluate(0.0, true);
            XYZ middlePoint = sheetSpaceCurve.Evaluate(0.5, true);
            XYZ endPoint = sheetSpaceCurve.Evaluate(1.0, true);

            startPoint = startPoint.ConvertToModelSpace(vp);
            endPoint = endPoint.ConvertToModelSpace(vp);
            middlePoint = middlePoint.ConvertToModelSpace(vp);

            Curve modelSpaceCurve = null;
            // A NurbSpline becomes an arc through the three converted points; every other curve
            // type, arcs included, becomes a straight line between the converted ends.
            if (sheetSpaceCurve is NurbSpline)
            {
                modelSpaceCurve = Arc.Create(startPoint, endPoint, middlePoint);
            }
            else
            {
                modelSpaceCurve = Line.CreateBound(startPoint, endPoint);
            }
            return modelSpaceCurve;
        }
        /// <summary>
        /// Builds a new curve of the same kind; a type not handled below leaves the list empty, so
        /// null is returned.
        /// </summary>
        public static Curve Flatten(this Curve curve)
        {
            var crvs = new System.Collections.Generic.List<Curve>();
            if (curve is Ellipse)
            {
                Ellipse ellipse = curve as Ellipse;
                // Radii, axis directions and end parameters are copied unchanged, and only the
                // centre passes through Flaten.
                crvs.Add(Ellipse.CreateCurve(ellipse.Center.Flaten(), ellipse.RadiusX, ellipse.RadiusY,
                    ellipse.XDirection, ellipse.YDirection, ellipse.GetEndParameter(0), ellipse.GetEndParameter(1)));
            }
            else if (curve is Line)
            {
                Line line = curve as Line;
                crvs.Add(Line.CreateBound(line.GetEndPoint(0).Flaten(), line.GetEndPoint(1).Flaten()));
            }
            else if (curve is Arc)
            {
                Arc arc = curve as Arc;
                // The arc is rebuilt from its two ends and its normalized midpoint.
                crvs.Add(Arc.Create(arc.GetEndPoint(0).Flaten(), arc.GetEndPoint(1).Flaten(), arc.Evaluate(0.5, true).Flaten()));
            }
            else if (curve is HermiteSpline)
            {
                HermiteSpline crv = curve as HermiteSpline;
                crvs.Add(
                    HermiteSpline.Create(
                    crv.ControlPoints.Select(o => o.Flaten()).ToList(),
                    crv.IsPeriodic
                    ));
            }
            else if (curve is NurbSpline)
            {
                NurbSpline crv = curve as NurbSpline;
                // Degree, knots and weights are kept, and only the control points change.
                crvs.Add(NurbSpline.CreateCurve(
                    crv.Degree,
                    crv.Knots.Cast<double>().ToList(),
                    crv.CtrlPoints.Select(o => o.Flaten()).ToList(),
                    crv.Weights.Cast<double>().ToList()
                    ));
            }
            return crvs.FirstOrDefault();
        }


    }
}
