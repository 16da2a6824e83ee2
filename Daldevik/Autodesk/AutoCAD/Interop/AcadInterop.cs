/*
 * Declares the embedded COM delegate for the application's begin-quit event; Cancel is passed by
 * reference, so a handler can change it.
 */
namespace Autodesk.AutoCAD.Interop
{
    [System.Runtime.InteropServices.TypeIdentifier("AA9A2205-75AA-43AD-9138-1767F1BB5E0C", "Autodesk.AutoCAD.Interop._DAcadApplicationEvents_BeginQuitEventHandler")]
    public delegate void _DAcadApplicationEvents_BeginQuitEventHandler([System.Runtime.InteropServices.In] [System.Runtime.InteropServices.Out] ref bool Cancel);
}
