/*
 * Builds an axis-aligned box from the tessellated points of all a solid's edges and attaches the
 * given transform as it is. The points are not transformed, so Min and Max stay in the solid's
 * coordinates.
 */
using Autodesk.Revit.DB;
using System;
using System.Linq;

namespace RvtApiEx.Extension
{
    public static class SolidEx
    {
        public static BoundingBoxXYZ GetBoundingBox(this Solid solid, Transform trans)
        {
            var points = solid.Edges.Cast<Edge>().SelectMany(edge => edge.Tessellate()).ToList();

            // A solid without edges has no points, so it raises ArgumentException instead of
            // returning a box.
            if (!points.Any())
                throw new ArgumentException("This family instance has no visible solid edges");

            var minX = points.Min(p => p.X);
            var minY = points.Min(p => p.Y);
            var minZ = points.Min(p => p.Z);
            var maxX = points.Max(p => p.X);
            var maxY = points.Max(p => p.Y);
            var maxZ = points.Max(p => p.Z);
            var min = new XYZ(minX, minY, minZ);
            var max = new XYZ(maxX, maxY, maxZ);

            return new BoundingBoxXYZ
            {
                Min = min,
                Max = max,
                Transform = trans
            };
        }
    }
}
