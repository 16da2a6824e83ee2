using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using System.Linq;

using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using AcadDatabase = Autodesk.AutoCAD.DatabaseServices.Database;

namespace Daldevik.Acad.Core
{
    /// <summary>
    /// Shortcuts to the active drawing and the reads and picks the markup overlay needs.
    /// </summary>
    public static class AcadInternals
    {
        /// <summary>
        /// The active document, or null while no drawing is open.
        /// </summary>
        public static Document CurrentDoc => Application.DocumentManager.MdiActiveDocument;

        /// <summary>
        /// The drawing of the active document, or null while no drawing is open.
        /// </summary>
        public static AcadDatabase CurrentDb => CurrentDoc?.Database;

        /// <summary>
        /// Get a rectangular window that contains the pattern: the extents of the entities of the
        /// current layout (currentLayout) or of Model. With titleBlock set, the largest block
        /// reference is taken as the title block and blockName receives its name; without one,
        /// or with titleBlock off, all entities count and blockName is empty. A layout without
        /// entities gives empty extents at the origin.
        /// </summary>
        public static Extents3d CalcExtentsFromEntities(Transaction tr, bool currentLayout, bool titleBlock, out string blockName)
        {
            blockName = string.Empty;
            var layouts = (DBDictionary)tr.GetObject(CurrentDb.LayoutDictionaryId, OpenMode.ForRead);
            var layout = (Layout)tr.GetObject(layouts.GetAt(currentLayout ? LayoutManager.Current.CurrentLayout : "Model"), OpenMode.ForRead);
            var space = (BlockTableRecord)tr.GetObject(layout.BlockTableRecordId, OpenMode.ForRead);

            var entities = space.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<Entity>().ToList();
            var block = !titleBlock ? null : entities.OfType<BlockReference>()
                .OrderByDescending(b => (b.GeometricExtents.MaxPoint.X - b.GeometricExtents.MinPoint.X) * (b.GeometricExtents.MaxPoint.Y - b.GeometricExtents.MinPoint.Y))
                .FirstOrDefault();
            if (block != null)
            {
                blockName = block.Name;
                return block.GeometricExtents;
            }

            var extents = new Extents3d();
            for (int i = 0; i < entities.Count; i++)
            {
                if (i == 0)
                    extents = entities[i].GeometricExtents;
                else
                    extents.AddExtents(entities[i].GeometricExtents);
            }
            return extents;
        }

        /// <summary>
        /// Asks the user for a point; false when the pick is cancelled.
        /// </summary>
        public static bool GetFirstPoint(Document doc, string prompt, out Point3d point)
        {
            var result = doc.Editor.GetPoint(new PromptPointOptions(prompt));
            point = result.Value;
            return result.Status == PromptStatus.OK;
        }

        /// <summary>
        /// Asks for a second point, rubber-banded from basePoint; false when the pick is cancelled.
        /// </summary>
        public static bool GetSecondPoint(Document doc, string prompt, Point3d basePoint, out Point3d point)
        {
            var options = new PromptPointOptions(prompt) { BasePoint = basePoint, UseBasePoint = true };
            var result = doc.Editor.GetPoint(options);
            point = result.Value;
            return result.Status == PromptStatus.OK;
        }
    }
}
