/*
 * Registers the plugin's AutoCAD commands and its load and unload hooks. On load, Initialize
 * records the platform and main window handle and sets WPF resource paths and the working
 * directory. It also captures the UI synchronization context for ACADManager and creates the
 * shared MainPage. MX_PALETTE uses that MainPage: the first call builds a docked palette around
 * it, and every call shows the palette again. Palette state changes ask MainPage to reload. The
 * other commands open an about dialog, a web page, a mail client or a license dialog.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;

using Daldevik.Acad.Core.ACAD;
using Daldevik.Mvvm.Views;

using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Exception = System.Exception;

namespace Daldevik.Acad
{
    public class MyCommands
    {
        /// <summary>
        /// Static so one palette is built on the first MX_PALETTE call and reused by every later
        /// call.
        /// </summary>
        private static PaletteSet _ps = null;
        /// <summary>
        /// A fixed GUID gives the palette the same identity each session, so AutoCAD can restore
        /// its saved size and docking.
        /// </summary>
        private static Guid _palletGuid = new Guid("25944EA4-817F-448E-B037-BB6BC83BDF41");

        /// <summary>
        /// The Session flag runs the command in application context, so it works with any document
        /// active or with none.
        /// </summary>
        [CommandMethod("MelbeNix_", "MX_PALETTE", CommandFlags.Modal | CommandFlags.Session)]
        public static void DaldevikPalette()
        {
            try
            {
                // The null-conditional skips the message when no drawing is open.
                Application.DocumentManager.MdiActiveDocument?.Editor.WriteMessage("\nShowing panel...");

                // First time?
                if (_ps == null)
                {
                    _ps = new PaletteSet("MelbeNix", "MX_PALETTE", _palletGuid);
                    _ps.Dock = DockSides.Right;
                    _ps.DockEnabled = DockSides.Right | DockSides.Left;
                    // A 100-pixel minimum width stops the docked palette collapsing to nothing; a
                    // height of 0 leaves height unconstrained.
                    _ps.MinimumSize = new System.Drawing.Size(100, 0);
                    // Hooked only inside the first-time branch, so repeat calls never stack a
                    // second handler.
                    _ps.StateChanged += _ps_StateChanged;
                    MainPage controlView = MainPage.Instance;
                    // Init runs once, together with the palette's creation.
                    controlView.Init();
                    _ps.AddVisual("AddVisual", controlView, true);
                }
                // These run on every call, so invoking the command again re-shows a palette the
                // user closed.
                _ps.KeepFocus = true;
                _ps.Visible = true;
            }
            catch (Exception ex)
            {
                // Errors are logged rather than rethrown to AutoCAD.
                Utility.Log.LogException(ex);
            }
        }

        /// <summary>
        /// Passes true for any new state except Hide and false when the palette is hidden.
        /// </summary>
        private static void _ps_StateChanged(object sender, PaletteSetStateEventArgs e)
        {
            try
            {
                // Skip Minimized
                MainPage.Instance.ReloadView(e.NewState != StateEventIndex.Hide);
            }
            catch (Exception ex)
            {
                Utility.Log.LogException(ex, Severity.Critical);
            }
        }

        [CommandMethod("MelbeNix_", "MX_ABOUT", CommandFlags.Modal)]
        public static void DaldevikAbout()
        {
            try
            {
                var win = new WinAboutView();
                // ShowDialog blocks the command until the about window closes.
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                Utility.Log.LogException(ex);
            }
        }

        [CommandMethod("MelbeNix_", "MX_HELP", CommandFlags.Modal)]
        public static void DaldevikHelp()
        {
            // Opens the page with the shell's default handler.
            Process.Start(@"https://support.example");
        }

        [CommandMethod("MelbeNix_", "MX_MAIL", CommandFlags.Modal)]
        public static void DaldevikMail()
        {
            try
            {
                // Hands a mailto address to the shell, which starts the default mail client.
                Process.Start(@"mailto:sales@vendor.example");
            }
            catch (Exception ex)
            {
                Utility.Log.LogException(ex);
            }
        }

        [CommandMethod("MelbeNix_", "MX_LICENSE", CommandFlags.Modal)]
        public static void DaldevikLicense()
        {
            try
            {
                Msg.ShowLicenseDialog();
            }
            catch (Exception ex)
            {
                Utility.Log.LogException(ex);
            }
        }

    }

    /// <summary>
    /// AutoCAD calls Initialize when it loads this assembly and Terminate when it unloads it.
    /// </summary>
    public class MyPlugin : IExtensionApplication
    {
        void IExtensionApplication.Initialize()
        {
            try
            {

                Globals.PlatformType = Platform.ACAD;
                Globals.MainWindowHandle = Application.MainWindow.Handle;

                Utility.WpfUtil.DefaultResourcePath = @"Mvvm/theme/Generic.xaml";
                Application.DocumentManager.MdiActiveDocument?.Editor.WriteMessage("\nMelbeNix loaded...");
                // Later relative paths resolved against the current directory then point into the
                // plugin's own folder.
                Directory.SetCurrentDirectory(Utility.FileUtility.GetAssemblyDirectoryPath());
                Utility.WpfUtil.UpdateResource(System.Reflection.Assembly.GetExecutingAssembly());

                Utility.WpfUtil.ExecutionDirectoryPaths.Add(Utility.FileUtility.GetAssemblyDirectoryPath());

                // HACK: Sometimes doesnt get set, so get it manually 
                ACADManager.Context = System.Threading.SynchronizationContext.Current;

                // MX_PALETTE and the palette state handler both use this instance.
                MainPage.Instance = new MainPage();
            }
            catch (Exception ex)
            {
                // A failure here is logged as Critical and does not stop AutoCAD loading.
                Utility.Log.LogException(ex, Severity.Critical);
            }
        }


        void IExtensionApplication.Terminate()
        {
            // Detaches WpfUtil.ResolveAssembly from assembly resolution on unload.
            AppDomain.CurrentDomain.AssemblyResolve -= Utility.WpfUtil.ResolveAssembly;
        }
    }
}
