/*
 * Casts a ray from a point along a direction in a 3D view and returns the references it hits,
 * nearest first. TraceOptions carries the ray, the target set (a filter or an id list), the ids to
 * exclude, the reference target type and whether links are searched. TraceElements chooses the
 * view, builds a ReferenceIntersector, drops excluded hits and sorts the rest by Proximity;
 * TraceElement takes only the nearest hit.
 */
using Autodesk.Revit.DB;
using System.Linq;

namespace RvtApiEx.Extension
{
    public static class Filters
    {
        /// <summary>
        /// Point and RayDirection must be set before tracing; the lists default to empty.
        /// </summary>
        public class TraceOptions
        {
            public XYZ Point = null;
            public XYZ RayDirection = null;
            public System.Collections.Generic.List<ElementId> Targetelements = new System.Collections.Generic.List<ElementId>();
            public System.Collections.Generic.List<ElementId> avoid = new System.Collections.Generic.List<ElementId>();
            public ElementFilter elfilt = null;
            public FindReferenceTarget reftarget = FindReferenceTarget.All;
            public bool HitLinkedElements = false;
            public Category LinkedCatFilter = null;
        }

        /// <summary>
        /// Trace all elements in projection blocking XYZ in RayDirection in current view
        /// </summary>
        public static ReferenceWithContext TraceElement(this TraceOptions tracop)
        {
            // TraceElements returns a List, so the cast succeeds; the first entry has the smallest
            // proximity, and no hits give null.
            return (TraceElements(tracop) as System.Collections.Generic.List<ReferenceWithContext> ?? TraceElements(tracop).ToList()).FirstOrDefault() ?? null;
        }

        /// <summary>
        /// Trace all elements in projection blocking XYZ in RayDirection in current view
        /// </summary>
        public static System.Collections.Generic.IList<ReferenceWithContext> TraceElements(TraceOptions tracop)
        {
            View3D v = RvtApi.Doc.ActiveView as View3D;
            // A view with an active section box is not used; another 3D view from ViewEx.GetView3d
            // is taken instead.
            if (v != null && v.IsSectionBoxActive) v = null;
            if (v == null)
                v = ViewEx.GetView3d("");

            ReferenceIntersector refIntersector = null;

            // The element filter takes precedence over the target id list; with neither (the
            // default empty list) every element is a target.
            if (tracop.elfilt != null)
                refIntersector = new ReferenceIntersector(tracop.elfilt, tracop.reftarget, v);
            else if (tracop.Targetelements != null && tracop.Targetelements.Count != 0)
                refIntersector = new ReferenceIntersector(tracop.Targetelements, tracop.reftarget, v);
            else refIntersector = new ReferenceIntersector(v);
            // When false, elements inside Revit links are not returned.
            refIntersector.FindReferencesInRevitLinks = tracop.HitLinkedElements;
            refIntersector.TargetType = tracop.reftarget;
            var refs = refIntersector.Find(tracop.Point, tracop.RayDirection);

            var ewcexc = new System.Collections.Generic.List<ReferenceWithContext>();
            foreach (var ewc in refs)
            {
                // Exclusion compares each hit reference's ElementId with the avoid list.
                if (tracop.avoid != null && tracop.avoid.Count != 0)
                {
                    if (!tracop.avoid.Contains(ewc.GetReference().ElementId))
                        ewcexc.Add(ewc);
                }
                else ewcexc.Add(ewc);
            }

            // Proximity is the distance from the ray origin, so sorting ascending puts the nearest
            // hit first.
            ewcexc = ewcexc.OrderBy(o => o.Proximity).ToList();
            return ewcexc;
        }
    }
}
