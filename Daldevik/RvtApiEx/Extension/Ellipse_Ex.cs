/*
 * Replaces an ellipse by two arcs that meet at the ellipse point at normalized parameter 0.5. Each
 * arc runs between a given end and that midpoint and passes through one tessellation point;
 * inverted swaps which point each arc uses.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace RvtApiEx.Extension
{
    public static class Ellipse_Ex
    {
        public static IList<Arc> ToArcs(this Ellipse curve, XYZ startPoint, XYZ endPoint, bool inverted)
        {
            List<Arc> edge = new List<Arc>();

            IList<XYZ> dots = curve.Tessellate();

            XYZ pointUp;
            XYZ pointDown;

            // With 40 tessellated points these are indices 10 and 38; fewer than two points would
            // fail here.
            pointUp = dots[dots.Count / 4];
            pointDown = dots[dots.Count - 2];

            Arc arc1 = null;
            Arc arc2 = null;

            if (!inverted)
            {
                arc1 = Autodesk.Revit.DB.Arc.Create(startPoint, curve.Evaluate(0.5, true), pointUp);
                arc2 = Autodesk.Revit.DB.Arc.Create(curve.Evaluate(0.5, true), endPoint, pointDown);
            }
            else
            {
                arc1 = Autodesk.Revit.DB.Arc.Create(startPoint, curve.Evaluate(0.5, true), pointDown);
                arc2 = Autodesk.Revit.DB.Arc.Create(curve.Evaluate(0.5, true), endPoint, pointUp);
            }

            edge.Add(arc1);
            edge.Add(arc2);
            return edge;
        }
    }
}
