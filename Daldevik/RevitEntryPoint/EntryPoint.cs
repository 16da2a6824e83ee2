/*
 * Revit add-in entry point. On startup it sets the platform globals and loads the theme resources,
 * then builds a ribbon tab with two large buttons and three stacked buttons. The UI application is
 * picked up on the first Idling event. At that point the handler subscribes to document open and
 * create events and registers the dockable pane. The pane's shown or hidden state is saved per
 * platform in Settings whenever its visibility changes, and it is restored when a document is
 * opened or created. The main page is created lazily through GetMainWindow.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Daldevik.Core;
using Daldevik.Core.Mvvm.Models;
using Daldevik.Mvvm.ViewModels;
using Daldevik.Mvvm.Views;
using Daldevik.RevitEntryPoint.Commands;
using Daldevik.Rvt;
using Daldevik.Utility;
using Daldevik.Utility.Extensions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Controls;

namespace Daldevik.RevitEntryPoint
{
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class AboutCommand : IExternalCommand
    {
        public virtual Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                // The assembly resolver is hooked only while the About dialog runs. The finally
                // block removes it even when an exception is thrown.
                AppDomain.CurrentDomain.AssemblyResolve += WpfUtil.ResolveAssembly;
                MainPageViewModel model = new MainPageViewModel(null);
                model.About();
            }
            catch (Exception ex)
            {
                Log.LogException(ex);
                message = ex.Message;
                return Result.Failed;
            }
            finally
            {
                AppDomain.CurrentDomain.AssemblyResolve -= WpfUtil.ResolveAssembly;
            }
            return Result.Succeeded;
        }
    }

    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class ThisApplication : IExternalApplication, IExternalCommandAvailability
    {
        /// <summary>
        /// Set in OnStartup. NavigatorCommand and the Idling handler reach the application through
        /// it.
        /// </summary>
        internal static ThisApplication _ThisApp;

        public ThisApplication()
        {
        }

        /// <summary>
        ///     Populate the dockable window with the embedded WindowControl
        ///     and register it with the Revit UI
        /// </summary>
        public void RegisterDockableWindow(UIControlledApplication application)
        {
            // GetMainWindow can create the page here, so the pane provider exists before
            // registration.
            application.RegisterDockablePane(Globals.UserDockablePaneId,
                "Navigator",
                _ThisApp.GetMainWindow() as IDockablePaneProvider);
        }

        public Result OnStartup(UIControlledApplication application)
        {
            try
            {
                // Set before anything else, because the template selectors and the per-platform
                // settings read the platform.
                Globals.PlatformType = Platform.REVIT;
                Globals.MainWindowHandle = application.MainWindowHandle;
                WpfUtil.DefaultResourcePath = @"Mvvm/theme/Generic.xaml";
                WpfUtil.UpdateResource(Assembly.GetExecutingAssembly());
                application.DockableFrameVisibilityChanged += ControlledApplication_DockableFrameVisibilityChanged;
                // Stored before Idling is subscribed, since GetUiApp calls RegisterDockableWindow
                // through this field.
                _ThisApp = this;
                application.CreateRibbonTab("MelbeNix");
                RibbonPanel panel =
                    application.CreateRibbonPanel("MelbeNix", "MelbeNix");
                Type navigatorCommand = typeof(NavigatorCommand);
                // ThisApplication implements IExternalCommandAvailability, so the Navigator and
                // About buttons are enabled only when a UI document is active.
                Type availCommand = GetType();
                Type aboutCommand = typeof(AboutCommand);
                Type helpCommand = typeof(HelpCommand);
                Type mailComamnd = typeof(MailCommand);
                Type licenceCommand = typeof(LicenceCommand);
                // Icon paths leave out the extension; CreateButtonData appends ".png".
                string resourcesPath = Path.Combine(FileUtility.GetApplicationResourcesPath(), "Icons", "Menu");
                string iconpath1 = Path.Combine(resourcesPath, "Daldevik_32");
                string iconpath2 = Path.Combine(resourcesPath, "Daldevik_16");
                string iconpath3 = Path.Combine(resourcesPath, "FL Help 32-8");
                string iconpath4 = Path.Combine(resourcesPath, "FL Help 16-8");
                string iconpath5 = Path.Combine(resourcesPath, "FL Navigator 32-8");
                string iconpath6 = Path.Combine(resourcesPath, "FL Navigator 16-8");
                string iconpath7 = Path.Combine(resourcesPath, "FL Mail 32-8");
                string iconpath8 = Path.Combine(resourcesPath, "FL Mail 16-8");
                string iconpath9 = Path.Combine(resourcesPath, "FL License 32-8");
                string iconpath10 = Path.Combine(resourcesPath, "FL License 16-8");
                List<PushButtonData> buttons = new List<PushButtonData>();
                List<PushButtonData> stacks = new List<PushButtonData>();
                buttons.Add(CreateButtonData("Navigator", navigatorCommand, availCommand,
                    iconpath5, iconpath6));
                buttons.Add(CreateButtonData("About", aboutCommand, availCommand, iconpath1,
                    iconpath2));
                // The three stacked buttons use HelpCommand as their availability class instead of
                // this application.
                stacks.Add(CreateButtonData("Help", helpCommand, typeof(HelpCommand),
                    iconpath3, iconpath4));
                stacks.Add(CreateButtonData("Mail", mailComamnd, typeof(HelpCommand), iconpath7,
                    iconpath8));
                stacks.Add(CreateButtonData("License", licenceCommand, typeof(HelpCommand),
                    iconpath9, iconpath10));
                foreach (PushButtonData button in buttons)
                {
                    panel.AddItem(button);
                }

                // Exactly three stacked items are expected, matching the three added above.
                panel.AddStackedItems(stacks[0], stacks[1], stacks[2]);
                try
                {
                    RvtApiEx.RvtApi.UcApp = application;
                    // The UI application is taken from the sender of the first Idling event, not
                    // from startup.
                    application.Idling += GetUiApp;
                }
                catch (Exception ex)
                {
                    Log.LogException(ex, Severity.Warning, "Undefined Exception", DebugLog.Release);
                    TaskDialog.Show("MelbeNix", ex.Message);
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Warning, "Undefined Exception", DebugLog.Release);
                TaskDialog.Show("MelbeNix", ex.Message);
            }
            // Succeeded is returned even after a caught startup error; the user sees the error in
            // a dialog instead.
            return Result.Succeeded;
        }

        private void ControlledApplication_DockableFrameVisibilityChanged(object sender,
            DockableFrameVisibilityChangedEventArgs e)
        {
            // The event fires for every dockable pane, so only this add-in's pane is handled.
            if (e.PaneId != Globals.UserDockablePaneId)
            {
                return;
            }

            try
            {
                // ReSharper disable once UnusedVariable
                DockablePane userDockablePane = RvtApiEx.RvtApi.UiApp.GetDockablePane(Globals.UserDockablePaneId);
                // A null result from loading settings is retried once. If it is still null, the
                // state is not saved.
                Settings docSet = Settings.LoadSettings();
                if (docSet == null)
                {
                    docSet = Settings.LoadSettings();
                }

                if (e.DockableFrameShown == false)
                {
                    // Hiding the pane clears the main page's rendering and records the window as
                    // closed for this platform.
                    MainPage.Instance.ClearRender();
                    if (docSet != null)
                    {
                        docSet.WindowStateDic[Globals.PlatformType] = false;
                    }
                }
                else
                {
                    // Showing the pane makes sure the page exists and records the window as open.
                    GetMainWindow(); // to init main window
                    if (docSet != null)
                    {
                        docSet.WindowStateDic[Globals.PlatformType] = true;
                    }
                }

                docSet?.SaveSettings();
            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Undefined Exception", DebugLog.Release);
            }
        }

        private PushButtonData CreateButtonData(string toolName, Type type, Type availabilityCommand,
            string icon32Path, string icon16Path)
        {
            // The name and the button text are the same. The assembly path and the full type name
            // let Revit locate the command class. A missing icon file throws, and the exception
            // goes to OnStartup's catch.
            PushButtonData data = new PushButtonData(toolName,
                toolName, FileUtility.GetAssemblyPath(), type.FullName)
            {
                LargeImage = new Bitmap(icon32Path + ".png").ConvertFromImage(),
                Image = new Bitmap(icon16Path + ".png").ConvertFromImage(),
                AvailabilityClassName = availabilityCommand.FullName
            };
            return data;
        }

        /// <summary>
        /// Categories are ignored. The result is true exactly when a UI document is active.
        /// </summary>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            bool status = false;
            if (applicationData.ActiveUIDocument is null)
            {
                status = false;
            }
            else
            {
                status = true;
            }

            return status;
        }

        private void Application_DocumentCreated(object sender, DocumentCreatedEventArgs e)
        {
            OnCreatingOrOpening();
        }

        private void ControlledApplication_DocumentOpened(object sender, DocumentOpenedEventArgs e)
        {
            OnCreatingOrOpening();
        }

        private void OnCreatingOrOpening()
        {
            try
            {
                // Opens started by the add-in itself do not change the pane's visibility.
                if (Globals.InternalDocumentOpening)
                {
                    return;
                }

                Settings settings = Settings.LoadSettings();
                // The pane is shown or hidden to match the saved Revit state. A missing key or
                // null settings throws here, and the catch logs it.
                SetWindowVisibility(settings.WindowStateDic[Platform.REVIT]);
            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Undefined Exception", DebugLog.Release);
            }
        }

        private void GetUiApp(object sender, IdlingEventArgs e)
        {
            try
            {
                // unsubscribe event.
                RvtApiEx.RvtApi.UcApp.Idling -= GetUiApp;
                RvtApiEx.RvtApi.UiApp = sender as UIApplication;
                // Document events are subscribed only after the UI application is known, since
                // both events are reached through it.
                RvtApiEx.RvtApi.UiApp.Application.DocumentOpened += ControlledApplication_DocumentOpened;
                RvtApiEx.RvtApi.UiApp.Application.DocumentCreated += Application_DocumentCreated;
                _ThisApp.RegisterDockableWindow(RvtApiEx.RvtApi.UcApp);
            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Undefined Exception", DebugLog.Release);
            }
        }


        public Result OnShutdown(UIControlledApplication application)
        {
            application.DockableFrameVisibilityChanged -= ControlledApplication_DockableFrameVisibilityChanged;
            // These unsubscriptions go through the UI application captured in GetUiApp.
            RvtApiEx.RvtApi.UiApp.Application.DocumentOpened -= ControlledApplication_DocumentOpened;
            RvtApiEx.RvtApi.UiApp.Application.DocumentCreated -= Application_DocumentCreated;
            return Result.Succeeded;
        }

        public void CreateWindow()
        {
            AppDomain.CurrentDomain.AssemblyResolve += WpfUtil.ResolveAssembly;
            try
            {
                // Constructed for its side effects only; the result is discarded and the page is
                // reached later through DockablePage.Instance.
                _ = new DockablePage();
                DockablePage.RefreshView();
            }
            finally
            {
                AppDomain.CurrentDomain.AssemblyResolve -= WpfUtil.ResolveAssembly;
            }
            // The external event handler is set up after the page exists and after the resolver is
            // removed.
            RvtApiEx.RvtApi.RvtSys.Setup_ExternalEventHandler();
            AppDomain.CurrentDomain.AssemblyResolve -= WpfUtil.ResolveAssembly;
        }

        public void SetWindowVisibility(bool state)
        {
            try
            {
                // The lookup uses the UI application captured on Idling. Any exception in this
                // method is swallowed, so a failed show or hide is silent.
                DockablePane userPane =
                    RvtApiEx.RvtApi.UiApp.GetDockablePane(Globals.UserDockablePaneId);

                // ReSharper disable once ConditionIsAlwaysTrueOrFalse
                if (userPane != null)
                {
                    if (state)
                    {
                        userPane.Show();
                        // The main page's view model is created only on the first show. Later
                        // shows reuse it.
                        if (MainPage.Instance.ViewModel == null)
                        {
                            MainPage.Instance.Init();
                        }
                    }
                    else
                    {
                        userPane.Hide();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The page counts as available only if it exists and reading IsVisible does not throw. A
        /// throw is logged and treated as unavailable.
        /// </summary>
        public bool IsMainWindowAvailable()
        {
            if (MainPage.Instance is null)
            {
                return false;
            }
            bool isAvailable = true;
            try
            {
                // ReSharper disable once UnusedVariable
                bool t = MainPage.Instance.IsVisible;
            }
            catch (Exception e)
            {
                Log.LogException(e, Severity.Warning, "Undefined Exception", DebugLog.Release);
                isAvailable = false;
            }
            return isAvailable;
        }

        /// <summary>
        ///     Gets the main page, creating it when it is not available
        /// </summary>
        public Page GetMainWindow()
        {
            // Check, create, check again: if the page is still unavailable after CreateWindow, the
            // method throws instead of returning a null page.
            if (IsMainWindowAvailable() == false)
            {
                _ThisApp.CreateWindow();
            }
            if (IsMainWindowAvailable() == false)
            {
                throw new InvalidOperationException("Main window not constructed.");
            }

            // Availability is checked on MainPage.Instance, but the page returned is
            // DockablePage.Instance.
            return DockablePage.Instance;
        }
    }
}
