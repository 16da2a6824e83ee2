/*
 * Revit external command that shows the licence dialog, wrapped in the same temporary
 * assembly-resolver hookup and error handling as the help command.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Daldevik.Utility;

namespace Daldevik.RevitEntryPoint {
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class LicenceCommand : IExternalCommand {
        public virtual Result Execute(ExternalCommandData commandData,
            ref string message, ElementSet elements) {
            try {
                AppDomain.CurrentDomain.AssemblyResolve +=
                    WpfUtil.ResolveAssembly;

                Msg.ShowLicenseDialog();
            } catch (Exception ex) {
                // On any exception the error is logged and its message is passed to Revit through
                // the ref parameter before Failed is returned.
                Log.LogException(ex);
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
