/*
 * Extension methods on Revit elements that produce a bounding box, the element's solids, a
 * linked-document test and sheet number and name text. GetBoundingBox asks Revit for the box and,
 * for elements that are not family instances and have none, falls back to GetSolidBoundingBox.
 * That method collects solids through GetSolids, boxes each one through SolidEx.GetBoundingBox and
 * merges the boxes with BoundingBoxEx.Merge. GetSolids without options, and IsLinked, read the
 * shared RvtApi.UiDoc and RvtApi.Doc, so both must be set before those calls. SheetNumberName
 * joins SheetNumber and SheetName, which read a sheet, a viewport's sheet, or a view's (or the
 * active view's) sheet parameter.
 */
using Autodesk.Revit.DB;
using Daldevik.Utility.Extensions;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RvtApiEx.Extension
{
    public static class ElementEx
    {
        /// <summary>
        /// Receives Element, tries to get it's BBox on requesting view, whereas:
        /// Works with both Element and FamilyInstance
        /// If no BBox directly get obtains for a non-FamilyInstance element, calculates BBox from solids
        /// </summary>
        public static BoundingBoxXYZ GetBoundingBox(this Element e, View v = null)
        {
            BoundingBoxXYZ bbx = null;

            // Family instances get no solid fallback, so for them a null box from Revit is
            // returned as null.
            if (e is FamilyInstance)
                bbx = (e as FamilyInstance).get_BoundingBox(v);
            else
            {
                bbx = e.get_BoundingBox(v);
                // A null box for the requested view triggers the solid-based calculation.
                if (bbx == null)
                    bbx = e.GetSolidBoundingBox();
            }
            return bbx;
        }

        public static BoundingBoxXYZ GetSolidBoundingBox(this Element e)
        {
            BoundingBoxXYZ bbx = null;

            List<Solid> solids = e.GetSolids();
            // Missing geometry and an empty solid list both end in null.
            if (solids == null)
                return null;
            if (!solids.Any())
                return bbx;
            // The element's model box, taken with a null view, supplies the transform for every
            // per-solid box; if it is null the result stays null even when solids exist.
            var basebb = e.get_BoundingBox(null);

            if (basebb != null)
            {
                var trans = basebb.Transform;
                // Solids without edges are skipped because SolidEx.GetBoundingBox throws on them.
                bbx = BoundingBoxEx.Merge(solids.Where(o => o.Edges.Size > 0).Select(o => o.GetBoundingBox(trans)));
            }
            return bbx;
        }

        /// <summary>
        /// Receives any element, options could be empty to get geometry with entry options.
        /// Checks first families: get's them directly or in geometryInstance
        /// Then checks for a linked element
        /// </summary>
        public static List<Solid> GetSolids(this Element e1, Autodesk.Revit.DB.Options op = null)
        {
            // Default options take the detail level from the category override in the active
            // graphical view, or the view's own detail level when the override is Undefined, and
            // include non-visible objects.
            if (op == null)
            {
                View v = RvtApi.UiDoc.ActiveGraphicalView;
                OverrideGraphicSettings vTempOver = new OverrideGraphicSettings();
                // Elements without a category keep a fresh OverrideGraphicSettings instead of the
                // view's category override.
                if (e1.Category != null)
                    vTempOver = v.GetCategoryOverrides(e1.Category.Id);

                op = new Autodesk.Revit.DB.Options()
                {
                    DetailLevel = vTempOver.DetailLevel == ViewDetailLevel.Undefined ? v.DetailLevel : vTempOver.DetailLevel,
                    IncludeNonVisibleObjects = true,
                };
            }
            // This is set even on caller-supplied options, so the caller's Options object is
            // changed.
            op.ComputeReferences = true;
            var geom = e1.get_Geometry(op);
            if (geom == null)
                return null;

            // Only top-level solids with positive volume are kept at this step.
            var solids = geom.Where(o => o is Solid).Cast<Solid>().Where(o => o.Volume > 0).ToList();

            if (solids.Count == 0)
            {
                // Instance geometry is searched only when no top-level solid qualified; these
                // solids are not filtered by volume.
                foreach (var instanceObject in geom.Where(o => o is GeometryInstance).Cast<GeometryInstance>())
                {
                    var symbolGeometries = instanceObject.GetInstanceGeometry().Where(o => o is Solid).Cast<Solid>().ToList();
                    if (symbolGeometries != null)
                        solids.AddRange(symbolGeometries);
                }
            }
            if (solids.Count != 0)
            {
                Transform trans = Transform.Identity;
                // A solid from another document whose file exists on disk is moved by the inverse
                // of the link transform; every other solid gets the identity transform.
                if (e1.IsLinked() && !string.IsNullOrWhiteSpace(e1.Document.PathName) && File.Exists(e1.Document.PathName))
                    trans = DocumentEx.GetTransformFromLink(RvtApi.Doc, e1.Document.PathName).Inverse;
                for (int i = 0; i < solids.Count; i++)
                    solids[i] = SolidUtils.CreateTransformed(solids[i], trans);
            }

            return solids;
        }

        public static bool IsLinked(this Element e)
        {
            // Linked means the element's document path differs from RvtApi.Doc's; two documents
            // with the same path, including two unsaved ones with empty paths, count as not
            // linked.
            return !e.Document.PathName.Equals(RvtApi.Doc.PathName);
        }

        public static string SheetNumberName(this Element element)
        {
            return $"{SheetNumber(element)} - {SheetName(element)}";
        }

        /// <summary>
        /// Obtains SheetNumber while parsing it even from View or Viewport. If parsing not done via 
        /// overal parameter of SHEET_NUMBER, it tries to get a value which is shared between objects.
        /// </summary>
        public static string SheetNumber(this Element element)
        {
            // Checked in order: a sheet itself, then a viewport's owning sheet, then the view's
            // SHEET_NUMBER parameter.
            if (element is ViewSheet vsheet) return vsheet.SheetNumber;
            if (element is Viewport vport)
            {
                var sht = element.Document.GetElement(vport.SheetId);
                if (sht != null)
                {
                    if (sht is ViewSheet vshtn) return vshtn.SheetNumber;
                }
            }

            Element vi = null;

            // Non-view elements read the parameter from their document's active view.
            if (element is View view) vi = element;
            else vi = element.Document.ActiveView;

            string sheetNumber = string.Empty;
            // If the parameter is missing the result is an empty string.
            var param = vi.get_Parameter(BuiltInParameter.SHEET_NUMBER);
            if (param != null) sheetNumber = param.ParseParameter(vi.Document, false, false);
            return sheetNumber;
        }

        public static string SheetName(this Element element)
        {
            // Same resolution order as SheetNumber, using the sheet's Name and the SHEET_NAME
            // parameter.
            if (element is ViewSheet vsheet) return vsheet.Name;
            if (element is Viewport vport)
            {
                var sht = element.Document.GetElement(vport.SheetId);
                if (sht != null)
                {
                    if (sht is ViewSheet vshtn) return vshtn.Name;
                }
            }

            Element vi = null;

            if (element is View view) vi = element;
            else vi = element.Document.ActiveView;

            string sheetName = string.Empty;
            var param = vi.get_Parameter(BuiltInParameter.SHEET_NAME);
            if (param != null) sheetName = param.ParseParameter(vi.Document, false, false);
            return sheetName;
        }
    }
}
