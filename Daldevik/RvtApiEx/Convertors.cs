/*
 * Holds a helper that orders curves and the static Revit session references that the other RvtApi
 * parts read. SortCurves chains unordered curves end to start into a CurveLoop. RvtApi exposes the
 * UI application, the active UI document and its document.
 */
namespace RvtApiEx
{
	using Autodesk.Revit.DB;
	using Autodesk.Revit.UI;
	using Daldevik.Rvt.APIUtility;
	using Daldevik.Utility.Extensions;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Security.Policy;

	using System.Windows;

	public static class ConvertersEx
	{
		/// <summary>
		/// Returns null for an empty sequence; otherwise it starts with the first curve, and on
		/// each pass it appends one unused curve whose start, or reversed end, meets the loop's
		/// current end. A curve counts as used once its midpoint is in points. Example: A 0→1, B
		/// 2→1, C 2→0 gives A, then B reversed, then C.
		/// </summary>
		public static CurveLoop SortCurves(this IEnumerable<Curve> originalloop)
		{
			var outputLoop = new CurveLoop();
			if (originalloop.Count() == 0)
				return null;
			outputLoop.Append(originalloop.ElementAt(0));

			var points = new List<XYZ>();
			points.Add(originalloop.ElementAt(0).Evaluate(0.5, false));


			// Count()+1 passes, each adding at most one curve, give every curve a chance to join
			// once its neighbour is in place.
			for (int num = 0; num <= originalloop.Count(); num++)
			{
				foreach (var crv in originalloop)
				{
					var midPoint = crv.Evaluate(0.5, false);
					if (!points.Any(o => o.IsAlmostEqualTo(midPoint)))
					{
						if (outputLoop.Last().GetEndPoint(1).IsAlmostEqualTo(crv.GetEndPoint(0)))
						{
							points.Add(midPoint);
							outputLoop.Append(crv);
							break;
						}
						if (outputLoop.Last().GetEndPoint(1).IsAlmostEqualTo(crv.GetEndPoint(1)))
						{
							points.Add(midPoint);
							outputLoop.Append(crv.CreateReversed());
							break;
						}
					}
				}
			}
			return outputLoop;
		}
	}
	public static partial class RvtApi
	{
		public static int RevitVersion { get; set; }
		public static UIApplication UiApp { get; set; }
		/// <summary>
		/// UiDoc needs UiApp to be set, and Doc is null when no UI document is active.
		/// </summary>
		public static UIDocument UiDoc => UiApp.ActiveUIDocument;
		public static UIControlledApplication UcApp { get; set; }
		public static Document Doc => UiDoc?.Document;

		
	}
}
