using System;
using System.Diagnostics;

namespace Daldevik
{
    /// <summary>
    /// Process-wide host state. The host entry point (Revit, AutoCAD or the standalone app) sets
    /// PlatformType and MainWindowHandle at start-up; DBManager is replaced whenever a project is
    /// opened or upgraded. The Revit-only members are in Globals.Revit.cs (002).
    /// </summary>
    public static partial class Globals
    {
        /// <summary>
        /// NONE until a host entry point has chosen its platform.
        /// </summary>
        public static Platform PlatformType { get; set; } = Platform.NONE;

        /// <summary>
        /// Owner window of the dialogs (the host main window).
        /// </summary>
        public static IntPtr MainWindowHandle { get; set; }

        /// <summary>
        /// Set by MainPage: true when the Sync app (..\Sync\MelbeNix.Sync.exe beside the add-in
        /// folder) is installed.
        /// </summary>
        public static bool HasSyncFeature { get; set; }

        /// <summary>
        /// The open project database.
        /// </summary>
        public static Database.SQLManager DBManager { get; set; }

        /// <summary>
        /// The system double-click time in milliseconds; a single click waits this long before it
        /// counts as a single click.
        /// </summary>
        public static int DoubleClicktime => System.Windows.Forms.SystemInformation.DoubleClickTime;

        /// <summary>
        /// Debug hook called after an exception is logged: breaks only while a debugger is
        /// attached, otherwise does nothing.
        /// </summary>
        public static void Break()
        {
            if (Debugger.IsAttached)
                Debugger.Break();
        }
    }
}
