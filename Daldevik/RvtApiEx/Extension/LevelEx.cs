using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RvtApiEx.Extension
{
    public static class LevelEx
    {
        /// <summary>
        /// Obtains all the levels from a document, sorts them by ascending and returns their ids as list
        /// </summary>
        public static List<ElementId> ArrangeLevels()
        {
            // Levels are sorted by ascending elevation, so the lowest of two equally distant
            // levels is kept.
            var levels = new FilteredElementCollector(RvtApi.Doc).
                WherePasses(new ElementClassFilter(typeof(Autodesk.Revit.DB.Level))).
                Cast<Autodesk.Revit.DB.Level>().OrderBy(x => x.Elevation).ToList();
            var ids = new List<ElementId>();
            for (int i = 0; i < levels.Count; i++)
            {
                ids.Add(levels[i].Id);
            }
            return ids;
        }

        /// <summary>
        /// Finds the closest level near the provided elevation, by default arranging and gathering levels prior comparison
        /// </summary>
        public static Autodesk.Revit.DB.Level GetLevel(this XYZ point)
        {
            var ids = LevelEx.ArrangeLevels();
            Autodesk.Revit.DB.Level RevitLevel = null;
            // The first level seeds the distance; for example, at Z 10 with levels at 0, 8 and 12,
            // both 8 and 12 are 2 away and 8 wins.
            double proximity = 0;
            foreach (var l in ids)
            {
                Autodesk.Revit.DB.Level UpperLevel = RvtApi.Doc.GetElement(l) as Autodesk.Revit.DB.Level;

                if (RevitLevel == null)
                {
                    RevitLevel = UpperLevel;
                    proximity = Math.Abs(UpperLevel.Elevation - point.Z);
                }

                else
                {
                    // A strict comparison keeps the earlier, lower level on ties.
                    if (Math.Abs(UpperLevel.Elevation - point.Z) < proximity)
                    {
                        RevitLevel = UpperLevel;
                        proximity = Math.Abs(UpperLevel.Elevation - point.Z);
                    }
                }
            }
            // Null when the document has no levels.
            return RevitLevel;
        }
    }
}
