/*
 * Small geometry helpers for Revit axis-aligned bounding boxes: the centre point, the union of
 * several boxes, and the X and Y extents that TextElementEx uses for bitmap sizing.
 */
namespace RvtApiEx.Extension
{
    using Autodesk.Revit.DB;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class BoundingBoxEx
    {
		public static XYZ GetCG(this BoundingBoxXYZ bbx)
		{

			return (bbx.Max + bbx.Min) * 0.5;
		}
		/// <summary>
		/// Null boxes are dropped, and if none remain both corners stay at the origin. Example:
		/// (0,0,0)-(1,1,1) and (2,-1,0)-(3,0,5) merge to (0,-1,0)-(3,1,5).
		/// </summary>
		public static BoundingBoxXYZ Merge(this IEnumerable<BoundingBoxXYZ> bbxsIn)
		{
			var bbxs = bbxsIn.Where(o => o != null).ToList();

			XYZ pmin = new XYZ(), pmax = new XYZ();
			if (bbxs.Count() > 0)
			{
				var maxes = bbxs.Select(o => o.Max);
				var mins = bbxs.Select(o => o.Min);

				double pMaxX = maxes.Max(o => o.X);
				double pMaxY = maxes.Max(o => o.Y);
				double pMaxZ = maxes.Max(o => o.Z);

				double pMinX = mins.Min(o => o.X);
				double pMinY = mins.Min(o => o.Y);
				double pMinZ = mins.Min(o => o.Z);

				pmax = new XYZ(pMaxX, pMaxY, pMaxZ);
				pmin = new XYZ(pMinX, pMinY, pMinZ);
			}
			return new BoundingBoxXYZ() { Min = pmin, Max = pmax };
		}
		/// <summary>
		/// Abs keeps the extent positive even when the corners are swapped.
		/// </summary>
		public static double Length(this BoundingBoxXYZ bbx)
		{
			return Math.Abs(bbx.Max.Y - bbx.Min.Y);
		}
		public static double Width(this BoundingBoxXYZ bbx)
		{
			return Math.Abs(bbx.Max.X - bbx.Min.X);
		}

		public static double Height(this BoundingBoxXYZ bbx)
		{
			return Math.Abs(bbx.Max.Y - bbx.Min.Y);
		}
	}
}
