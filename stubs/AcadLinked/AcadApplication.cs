// Stand-in for the AutoCAD COM type library (Autodesk.AutoCAD.Interop): the application object with its
// BeginQuit event. Compiled into the add-in beside the embedded delegate it raises (AcadInterop.cs).
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Autodesk.AutoCAD.Interop
{
    public interface AcadApplication
    {
        event _DAcadApplicationEvents_BeginQuitEventHandler BeginQuit;
        void Quit();
    }

    /// <summary>The object Application.AcadApplication hands out.</summary>
    public class AcadApplicationClass : AcadApplication
    {
        public event _DAcadApplicationEvents_BeginQuitEventHandler BeginQuit;

        /// <summary>Raises BeginQuit; unless a handler cancels, closes every document without saving.</summary>
        public void Quit()
        {
            bool cancel = false;
            BeginQuit?.Invoke(ref cancel);
            if (cancel)
                return;
            foreach (var doc in AcadApp.DocumentManager.Cast<Document>().ToList())
                doc.CloseAndDiscard();
        }
    }
}
