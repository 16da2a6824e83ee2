using Autodesk.AutoCAD.DatabaseServices;
using Daldevik.Core.Mvvm.Models;

namespace Daldevik.Acad.Core.API
{
    public partial class AcadDaldevikLayout
    {
        public partial class AcadDaldevikPlatform
        {
            /// <summary>
            /// The layout of the current drawing whose name partly matches, as PdfPage matches
            /// page labels; ObjectId.Null when none does.
            /// </summary>
            public ObjectId PartialMatchedLayoutId(string name)
            {
                return PdfPage.PartialMatchedLayoutId(name, out _);
            }
        }
    }
}
