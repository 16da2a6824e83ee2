using Autodesk.AutoCAD.DatabaseServices;
using Daldevik.Acad.Core;
using System;
using System.Linq;

using AcadDatabase = Autodesk.AutoCAD.DatabaseServices.Database;

namespace Daldevik.Core.Mvvm.Models
{
    public partial class PdfPage
    {
        /// <summary>
        /// Partially match ACAD layout name with the PDF page name, in the current drawing.
        /// </summary>
        public static ObjectId PartialMatchedLayoutId(string name, out string title)
        {
            return PartialMatchedLayoutId(AcadInternals.CurrentDb, name, out title);
        }

        /// <summary>
        /// Partially match ACAD layout name with the PDF page name, case aside: a layout of the
        /// same name first, then the first layout whose name holds the page name ("A101" finds
        /// "A101 - Ground Floor"), then the longest layout name the page name holds ("A101 -
        /// Ground Floor" finds "A101"). Model is never matched. title receives the layout name;
        /// with no match the id is ObjectId.Null and title is empty.
        /// </summary>
        public static ObjectId PartialMatchedLayoutId(AcadDatabase db, string name, out string title)
        {
            title = string.Empty;
            if (db == null || string.IsNullOrEmpty(name))
                return ObjectId.Null;

            Layout match;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var layouts = ((DBDictionary)tr.GetObject(db.LayoutDictionaryId, OpenMode.ForRead))
                    .Select(entry => (Layout)tr.GetObject(entry.Value, OpenMode.ForRead))
                    .Where(layout => !layout.ModelType).ToList();
                match = layouts.FirstOrDefault(layout => string.Equals(layout.LayoutName, name, StringComparison.OrdinalIgnoreCase))
                    ?? layouts.FirstOrDefault(layout => layout.LayoutName.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                    ?? layouts.Where(layout => name.IndexOf(layout.LayoutName, StringComparison.OrdinalIgnoreCase) >= 0)
                              .OrderByDescending(layout => layout.LayoutName.Length).FirstOrDefault();
                tr.Commit();
            }

            if (match == null)
                return ObjectId.Null;
            title = match.LayoutName;
            return match.ObjectId;
        }
    }
}
