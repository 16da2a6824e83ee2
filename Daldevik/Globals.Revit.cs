using System;
using Autodesk.Revit.UI;

namespace Daldevik
{
    /// <summary>
    /// Revit-only members of Globals. The pane id is cached in an object-typed field, so Globals
    /// holds no Revit-typed field and still loads where RevitAPI is absent.
    /// </summary>
    public static partial class Globals
    {
        static readonly Guid s_userDockablePaneGuid = new Guid("c7e56ce1-1c4a-46ff-bfaf-5e056657ac6a");
        static object s_userDockablePaneId;

        /// <summary>
        /// True while the add-in itself opens a document, so the document events can tell it
        /// apart from one the user opened.
        /// </summary>
        public static bool InternalDocumentOpening { get; set; }

        /// <summary>
        /// Id of the Navigator dockable pane; the same instance on every read.
        /// </summary>
        public static DockablePaneId UserDockablePaneId
        {
            get
            {
                if (s_userDockablePaneId == null)
                    s_userDockablePaneId = new DockablePaneId(s_userDockablePaneGuid);
                return (DockablePaneId)s_userDockablePaneId;
            }
        }
    }
}
