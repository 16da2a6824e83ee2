/*
 * Revit external command that opens a support web page through the operating system and reports
 * success or failure back to Revit.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Daldevik.Utility;

namespace Daldevik.RevitEntryPoint {
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class HelpCommand : IExternalCommand, IExternalCommandAvailability {
        public virtual Result Execute(ExternalCommandData commandData,
            ref string message, ElementSet elements) {
            try {
                // The resolver is attached only for the duration of this call and detached in the
                // finally block, so it is removed whether the launch succeeds or throws.
                AppDomain.CurrentDomain.AssemblyResolve +=
                    WpfUtil.ResolveAssembly;

                System.Diagnostics.Process.Start(
                    "https://support.vendor.example");
            } catch (Exception ex) {
                Log.LogException(ex);
                message = ex.Message;
                return Result.Failed;
            } finally {
                AppDomain.CurrentDomain.AssemblyResolve -=
                    WpfUtil.ResolveAssembly;
            }
            return Result.Succeeded;
        }

        public bool IsCommandAvailable(UIApplication applicationData,
            CategorySet selectedCategories) {
            // Returning true without inspecting the arguments leaves the command enabled in every
            // context.
            return true;
        }
    }
}
