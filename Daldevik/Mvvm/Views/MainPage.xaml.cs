/*
 * Hosts the dockable pane's main page inside Revit and keeps its issue view model in step with the
 * host. Init builds the MainPageViewModel, registers exception and assembly-resolve handlers,
 * subscribes to view, document, application and pane events, and loads the default project when no
 * view is open. The event handlers then clear markup rendering, drop the selected issue or reload
 * the summary as the user switches views, documents or pane visibility. currentPlatFormDocument
 * remembers the last active document path so a view switch can tell whether the document changed.
 * ClearMainPage runs when the application closes and tears down the view model, the database
 * manager, the temp folders and the handlers Init added.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using RvtApiEx;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.DB.Events;
using System.Windows.Interactivity;
using Daldevik.Mvvm.ViewModels;
using System.Windows;
using System.IO;
using Autodesk.Revit.DB;
using Daldevik.Utility;
using Daldevik.Core.Mvvm.Views;
using TaskDialog = Autodesk.Revit.UI.TaskDialog;
using Daldevik.Utility.Extensions;
using System.Windows.Threading;
using Daldevik.Core.Mvvm.ModelViews;
using Daldevik.Core.Mvvm.ViewModels;
using ExceptionHandler = Daldevik.Utility.Extensions.EventsEx.ExceptionHandler;

namespace Daldevik.Mvvm.Views
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Set by the constructor to the most recently created page, so other views such as
        /// SettingsView can reach its ViewModel without a reference being passed in.
        /// </summary>
        static public MainPage Instance;

        /// <summary>
        /// Compared with the active document's path on each view activation; it starts as an empty
        /// string when no document is open at subscription time.
        /// </summary>
        private string currentPlatFormDocument;

        /// <summary>
        /// Records the current document path before subscribing, so the first ViewActivated
        /// compares against the document already open rather than treating it as new. Each handler
        /// added here is removed again in PlatForm_Clean_Revit; subscribing twice without that
        /// would run every handler twice.
        /// </summary>
        private void PlatForm_InitializeEvents_Revit()
        {
            currentPlatFormDocument = RvtApi.Doc?.PathName ?? "";
            RvtApi.UiApp.ViewActivated += UiApp_ViewActivated;
            RvtApi.UiApp.Application.DocumentClosed += Application_DocumentClosed;
            RvtApi.UiApp.ApplicationClosing += UiApp_ApplicationClosing;
            RvtApi.UcApp.DockableFrameVisibilityChanged += UcApp_DockableFrameVisibilityChanged;
        }

        /// <summary>
        /// Reacts only to the pane whose id is Globals.UserDockablePaneId and hands the new
        /// visibility to ReloadView. Exceptions are logged rather than rethrown, so they do not
        /// propagate back into the host's event raise.
        /// </summary>
        public void UcApp_DockableFrameVisibilityChanged(object sender, DockableFrameVisibilityChangedEventArgs e)
        {
            try
            {
                if (e.PaneId == Globals.UserDockablePaneId)
                {
                    ReloadView(e.DockableFrameShown);
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Undefined Exception", DebugLog.Release);
            }
        }

        /// <summary>
        /// Tears down the page as the host application shuts down.
        /// </summary>
        private void UiApp_ApplicationClosing(object sender, ApplicationClosingEventArgs e)
        {
            ClearMainPage();
        }

        // If the document has already closed, 
        // we discard the data context in order to prevent from data missing
        private void Application_DocumentClosed(object sender, DocumentClosedEventArgs e)
        {
            // Acts only when an issue control exists. If no document remains open, the view model
            // is asked about saving the current view, passing false, before the selected issue is
            // cleared.
            IssueControlViewModel issueControl = ViewModel?.IssueSummaryContext?.IssueControlContext;
            if (issueControl != null)
            {
                if (RvtApi.UiApp.Application.Documents.IsEmpty)
                {
                    ViewModel.AskForSavingCurrentView(false);
                }
                issueControl.SelectedModel = null;
            }
        }

        /// <summary>
        /// Gate for loading the default project. It returns false with no active document or no
        /// view model yet, and false when a view is already shown and the active document is a
        /// family document. A project document returns true whether or not a view is current.
        /// </summary>
        private bool Platform_PreLoadDefaultProject_Revit()
        {
            if (RvtApi.Doc == null || ViewModel == null)
            {
                return false;
            }
            if (ViewModel.CurrentView != null && RvtApi.Doc.IsFamilyDocument)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Clears rendering first, then runs the handler removals as a named command with no
        /// transaction, since the lambda only unsubscribes and changes nothing in the model.
        /// </summary>
        private async Task PlatForm_Clean_Revit()
        {
            ClearRender();
            await TaskDelay.DontWait(RvtApi.RvtSys.RvtCommand.Execute("unregister Events",
               t => 
               {  
                  RvtApi.UiApp.ViewActivated -= UiApp_ViewActivated;
                  RvtApi.UiApp.Application.DocumentClosed -= Application_DocumentClosed;
                  RvtApi.UiApp.ApplicationClosing -= UiApp_ApplicationClosing;
                  RvtApi.UcApp.DockableFrameVisibilityChanged -= UcApp_DockableFrameVisibilityChanged;
               }, Rvt.APIUtility.TransactionKind.WithoutTransaction));
        }

        public void Platform_ClearMainPage()
        {
        }

        /// <summary>
        /// Runs on every view switch in the host. A family document or a different document path
        /// first re-checks the issue control's view pages and clears rendering, and the path is
        /// then stored for the next comparison. Family documents stop there. Otherwise a non-sheet
        /// view clears rendering, and a new document goes through LoadDefaultProject. Within the
        /// same document, the selected issue is either redrawn or deselected.
        /// </summary>
        private void UiApp_ViewActivated(object sender, ViewActivatedEventArgs e)
        {
            // isOtherDocument is computed before currentPlatFormDocument is overwritten below, so
            // it reflects the previous activation.
            bool isOtherDocument = !RvtApi.Doc.PathName.EQ(currentPlatFormDocument);
            if (ViewModel != null)
            {
                if (RvtApi.Doc.IsFamilyDocument || isOtherDocument)
                {
                    ViewModel.IssueSummaryContext.IssueControlContext?.CheckViewPages();
                    ClearRender();
                }
            }
            currentPlatFormDocument = RvtApi.Doc.PathName;
            // If it is family document, no need to reload
            if (RvtApi.Doc.IsFamilyDocument)
            {
                return;
            }

            if (!(e.CurrentActiveView is ViewSheet))
            {
                ClearRender();
            }

            if (isOtherDocument)
            {
                LoadDefaultProject();
                return;
            }
            
            IssueControlViewModel issueControl = ViewModel?.IssueSummaryContext?.IssueControlContext;

            if (issueControl != null)
            {
                var issue = issueControl.SelectedModel;
                if (issue != null)
                {
                    // Example: for a selected issue whose page ViewId is 1234, activating sheet
                    // 1234 redraws its markup if a title block model exists. Activating sheet
                    // 5678, a non-sheet view, or any view while ViewId is null deselects the
                    // issue.
                    if (e.CurrentActiveView is ViewSheet sheet
                        && issue.IssueData.PageModel.ViewId != null
                        && sheet.Id.IntegerValue == issue.IssueData.PageModel.ViewId.IntegerValue)
                    {
                        if (issue.IssueData.PageModel.TitleBlockModel != null)
                        {
                            issue.Platform_DisplayMarkup();
                        }
                    }
                    else
                    {
                        issueControl.SelectedModel = null;
                    }
                }
            }
        }

        /// <summary>
        /// Null before Init and again after ClearMainPage, which is why most members check it
        /// before use.
        /// </summary>
        public MainPageViewModel ViewModel { get; set; }

        /// <summary>
        /// Sets Instance and the shared dispatcher before InitializeComponent. The assembly
        /// resolver is attached only while resources and XAML load, then removed.
        /// </summary>
        public MainPage()
        {
            Instance = this;

            WpfUtil.DefaultResourcePath = @"Mvvm/theme/Generic.xaml";
            
            // Check sync client is existed
            string syncPath = "MelbeNix.Sync.exe";
            // Looks for the sync executable in a Sync folder beside the assembly's directory.
            // HasSyncFeature reflects whether that file existed at construction time only.
            syncPath = Path.Combine(FileUtility.GetAssemblyDirectoryPath(), "..\\Sync", syncPath);

            Globals.HasSyncFeature = File.Exists(syncPath);

            // Static and shared by all view models, so the last constructed page's dispatcher is
            // the one they use.
            Utility.Mvvm.ViewModels.ViewModel.MainDispatcher = Dispatcher;

            // Load resources
            AppDomain.CurrentDomain.AssemblyResolve += WpfUtil.ResolveAssembly;
            WpfUtil.LoadResources(this);

            InitializeComponent();
            AppDomain.CurrentDomain.AssemblyResolve -= WpfUtil.ResolveAssembly;
        }

        /// <summary>
        /// Must run after construction and before host events arrive, because the handlers use
        /// ViewModel, which is created here. Installs global exception handlers that ClearMainPage
        /// later removes. The resolver is removed before it is added, so it is not subscribed
        /// twice, and it stays attached only while the view model is built and events are
        /// subscribed.
        /// </summary>
        public void Init()
        {
            WpfUtil.ExecutionDirectoryPaths.Add(FileUtility.GetAssemblyDirectoryPath());

            AppDomain.CurrentDomain.UnhandledException += ExceptionHandler.CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += ExceptionHandler.UnobservedException;
            Dispatcher.UnhandledException += ExceptionHandler.Application_DispatcherUnhandledException;

            AppDomain.CurrentDomain.AssemblyResolve -= WpfUtil.ResolveAssembly;
            AppDomain.CurrentDomain.AssemblyResolve += WpfUtil.ResolveAssembly;


            DataContext = ViewModel = new MainPageViewModel(this);

            // Subscribe Revit Events
            PlatForm_InitializeEvents();

            if (ViewModel.CurrentView == null)
            {
                // Load default project folder files
                LoadDefaultProject();
            }

            AppDomain.CurrentDomain.AssemblyResolve -= WpfUtil.ResolveAssembly;
        }

        /// <summary>
        /// When the pane is hidden, rendering is cleared. When it is shown, the issue summary
        /// reloads, and nothing happens if no view model or summary exists. Errors are logged at
        /// critical severity instead of thrown.
        /// </summary>
        public void ReloadView(bool isShown)
        {
            try
            {
                if (!isShown)
                {
                    ClearRender();
                }
                else
                {
                    ViewModel?.IssueSummaryContext?.Reload();
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Undefined Exception", DebugLog.Release);
            }
        }

        public void ClearRender()
        {
            // Does nothing before Init or after ClearMainPage, when ViewModel is null.
            if (ViewModel == null)
                return;

            ViewModel.IssueSummaryContext?.IssueControlContext?.ClearRender();
        }

        // When revit is closed, we will clear Issues Manager panel views.
        public async void ClearMainPage()
        {
            // The view model is cleaned and released first, so later handlers that check ViewModel
            // see null and do nothing. The database manager is disposed even when there was no
            // view model.
            if (ViewModel != null)
            {
                ViewModel.Clean();
                ViewModel = null;
            }
            Globals.DBManager.Dispose();

            FileUtility.CleanTempFolders();
            await PlatForm_Clean();

            // The global exception and resolve handlers are removed only after PlatForm_Clean
            // completes, so failures during cleanup still reach them.
            AppDomain.CurrentDomain.UnhandledException -= ExceptionHandler.CurrentDomain_UnhandledException;
            Dispatcher.UnhandledException -= ExceptionHandler.Application_DispatcherUnhandledException;
            AppDomain.CurrentDomain.AssemblyResolve -= WpfUtil.ResolveAssembly;
            TaskScheduler.UnobservedTaskException -= ExceptionHandler.UnobservedException;
        }

        public void LoadDefaultProject()
        {
            if (!Platform_PreLoadDefaultProject()) return;
            
            // With a view already open, the default project is not reloaded; the issue control's
            // selection is cleared and its view pages re-checked instead. With no view, the view
            // model loads its defaults.
            if (ViewModel.CurrentView != null)
            {
                IssueSummaryView summaryView = null;
                if (ViewModel.CurrentView is SettingsView)
                {
                    // From settings, the first view on the stack is taken as the issue summary; if
                    // it or the current view is not an IssueSummaryView, summaryView is null and the
                    // next access throws.
                    summaryView = ViewModel.ViewStack.First() as IssueSummaryView;
                }
                else
                {
                    summaryView = ViewModel.CurrentView as IssueSummaryView;
                }
                
                var issueControl = summaryView.ViewModel.IssueControlContext;
                if (issueControl != null)
                {
                    issueControl.SelectedModel = null;
                    issueControl.CheckViewPages();
                }
            }
            else
            {
                ViewModel.LoadDefaults();
            }
        }
    }
}
