using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Daldevik.Utility;

namespace Daldevik.RevitEntryPoint {
    /// <summary>
    /// The ribbon's Mail button: opens the default mail client on the same address as AutoCAD's
    /// MX_MAIL. Its availability class is HelpCommand, so it is always enabled.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class MailCommand : IExternalCommand {
        public virtual Result Execute(ExternalCommandData commandData,
            ref string message, ElementSet elements) {
            try {
                AppDomain.CurrentDomain.AssemblyResolve +=
                    WpfUtil.ResolveAssembly;

                System.Diagnostics.Process.Start(@"mailto:sales@vendor.example");
            } catch (Exception ex) {
                Log.LogException(ex);
                // Revit shows this text to the user with the Failed result.
                message = ex.Message;
                return Result.Failed;
            } finally {
                AppDomain.CurrentDomain.AssemblyResolve -=
                    WpfUtil.ResolveAssembly;
            }
            return Result.Succeeded;
        }
    }
}
