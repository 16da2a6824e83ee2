using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Linq;

namespace RvtApiEx.Extension
{
    public static class XYZEx
    {
        /// <summary>
        /// Converts a point on a sheet or view to model space
        /// </summary>
        /// <param name="pointOnSheet">A point on a given viewport or, if null, the active view</param>
        /// <param name="viewPort">A given viewport or null for active view</param>
        /// <returns>The point in model space</returns>
        public static XYZ ConvertToModelSpace(this XYZ pointOnSheet, Viewport viewPort = null)
        {
            // With no viewport given, the active view's crop transform is used and no sheet offset
            // is applied.
            var view = RvtApi.UiDoc.ActiveGraphicalView;
            var transform = view.CropBox.Transform;
            var viewportOffset = XYZ.Zero;
            if (viewPort != null)
            {
                view = viewPort.Document.GetElement(viewPort.ViewId) as View;
                transform = view.CropBox.Transform;
                var vbbx = view.Outline;
                var vcenter = (vbbx.Min + vbbx.Max) / 2;
                var viewCenter = new XYZ(vcenter.U, vcenter.V, 0);
                var vpoln = viewPort.GetBoxOutline();
                var vpcenter = (vpoln.MinimumPoint + vpoln.MaximumPoint) / 2;
                var viewportCenter = new XYZ(vpcenter.X, vpcenter.Y, 0);
                // This is the shift between the viewport centre on the sheet and the view outline
                // centre, so sheet points are measured relative to the view.
                viewportOffset = viewportCenter.Subtract(viewCenter);
            }
            int scale = view.Scale;
            // Sheet distances are multiplied by the view scale to get model distances. For
            // example, an offset of 0.01 at scale 100 becomes 1.0 in model units.
            return transform.OfPoint((pointOnSheet - viewportOffset) * scale);
        }

        /// <summary>
        /// Align bounding box with view
        /// </summary>
        /// <param name="bbx"></param>
        /// <param name="view"></param>
        /// <returns>bounding box aligned with view</returns>
        public static BoundingBoxXYZ GetAlignedBBX(this BoundingBoxXYZ bbx, View view)
        {
            // Picks the diagonal of the box whose projection on the view plane is longer, then
            // expresses the box in the view's crop coordinates.
            var plane = Plane.CreateByNormalAndOrigin(view.ViewDirection, view.Origin);
            var maxPoint = bbx.Max;
            var minPoint = bbx.Min;
            var projection1 = Project(maxPoint, plane);
            var projection2 = Project(minPoint, plane);
            var distToMax = projection2.DistanceTo(projection1);
            var point1 = new XYZ(maxPoint.X, minPoint.Y, maxPoint.Z);
            var point2 = new XYZ(minPoint.X, maxPoint.Y, minPoint.Z);
            var projection3 = Project(point1, plane);
            var projection4 = Project(point2, plane);
            var distToMin = projection4.DistanceTo(projection3);
            // If the other diagonal appears longer when projected, its corners are used so the box
            // covers the full visible extent.
            if (distToMax < distToMin)
            {
                minPoint = point2;
                maxPoint = point1;
            }

            var transform = view.CropBox.Transform;
            maxPoint = transform.Inverse.OfPoint(maxPoint);
            minPoint = transform.Inverse.OfPoint(minPoint);

            // The corners are sorted on each axis after the transform, because the transform can
            // swap which corner is smaller.
            bbx.Max = new XYZ(Math.Max(minPoint.X, maxPoint.X), Math.Max(maxPoint.Y, minPoint.Y), Math.Max(maxPoint.Z, minPoint.Z));
            bbx.Min = new XYZ(Math.Min(minPoint.X, maxPoint.X), Math.Min(maxPoint.Y, minPoint.Y), Math.Min(maxPoint.Z, minPoint.Z));
            return bbx;
        }

        /// <summary>
        /// Orthogonal projection of a point onto the plane. The normal is normalized so the
        /// distance scale stays correct.
        /// </summary>
        private static XYZ Project(XYZ point, Plane plane)
        {
            var planeOrigin = plane.Origin;
            var planeNormal = plane.Normal.Normalize();
            return point - planeNormal.Multiply(planeNormal.DotProduct(point - planeOrigin));
        }

        /// <summary>
        /// Flatten this point to baselevel
        /// </summary>
        /// <param name="point"></param>
        /// <returns>The point with Z = 0</returns>
        public static XYZ Flaten(this XYZ point)
        {
            return new XYZ(point.X, point.Y, 0);
        }

        /// <summary>
        /// Round a point to specified decimal places
        /// </summary>
        /// <param name="point"></param>
        /// <param name="round"></param>
        /// <returns>Rounded xyz</returns>
        public static XYZ Round(this XYZ point, int round)
        {
            return new XYZ(Math.Round(point.X, round), Math.Round(point.Y, round), Math.Round(point.Z, round));
        }
    }
}
