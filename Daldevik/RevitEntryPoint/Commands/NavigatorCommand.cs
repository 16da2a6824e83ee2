/*
 * Ribbon command that shows the dockable pane through the application instance stored at startup.
 * On any exception it logs it, passes the message back to Revit and reports failure.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Daldevik.Utility;
using System;

namespace Daldevik.RevitEntryPoint.Commands
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class NavigatorCommand : IExternalCommand
    {
        public virtual Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                ThisApplication._ThisApp.SetWindowVisibility(true);
            }
            catch (Exception ex)
            {
                Log.LogException(ex);
                message = ex.Message;
                return Result.Failed;
            }
            return Result.Succeeded;
        }
    }
}
