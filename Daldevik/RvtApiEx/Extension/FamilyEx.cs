/*
 * Finds families by name and returns their types. Load_Family_Symbol searches RvtApi.Doc with a
 * case-sensitive name match and returns the first type, or the one with the given name. GetFamily
 * searches any document, ignoring case, and GetFamilySymbols resolves every type id of a family.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using System.Collections.Generic;
using System.Linq;

namespace RvtApiEx.Extension
{
    public static class FamilyEx
    {
        public static FamilySymbol Load_Family_Symbol(string FamilyName, string SymbolName = "")
        {
            Family fam = null;
            FilteredElementCollector fc_fam =
                new FilteredElementCollector(RvtApi.Doc).OfClass(typeof(Family));
            int fc_count = fc_fam.Count(e => e.Name.Equals(FamilyName));
            if (0 < fc_count)
            {
                // With duplicate names the first collected family wins.
                fam = (fc_fam.First(e => e.Name.Equals(FamilyName)) as Family);
            }

            if (fam == null) return null;

            var symbol_ids = fam.GetFamilySymbolIds();
            foreach (var symbol_id in symbol_ids)
            {
                var inSymbol = RvtApi.Doc.GetElement(symbol_id) as FamilySymbol;
                // An empty SymbolName returns the first type id's element.
                if (SymbolName == "")
                    return inSymbol;
                // Type names must match exactly; no match gives null.
                if (inSymbol.Name == SymbolName)
                    return inSymbol;
            }
            return null;
        }

        /// <summary>
        /// Gets single Family element from family name in current document
        /// </summary>
        public static Family GetFamily(this Document doc, string familyName)
        {
            var e = new FilteredElementCollector(doc).OfClass(typeof(Family)).GetElementIterator();

            while (e.MoveNext())
            {
                var fam = e.Current as Family;
                // Comparison is case-insensitive and returns the first match.
                if (fam.Name.ToLower() == familyName.ToLower())
                    return fam;
            }

            return null;
        }

        public static List<FamilySymbol> GetFamilySymbols(this Family family)
        {
            List<FamilySymbol> res = new List<FamilySymbol>();
            foreach (var id in family.GetFamilySymbolIds())
            {
                // Ids that do not resolve to a FamilySymbol are skipped.
                if (family.Document.GetElement(id) is FamilySymbol symbol)
                    res.Add(symbol);
            }
            return res;
        }
    }
}
