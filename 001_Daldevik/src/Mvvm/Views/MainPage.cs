using Autodesk.AutoCAD.ApplicationServices;
using Daldevik.Acad.Core.ACAD;
using Daldevik.Core.Mvvm.Views;
using Daldevik.Mvvm.ViewModels;
using Daldevik.Utility;
using Daldevik.Utility.Extensions;
using Daldevik.Utility.Extensions.EventsEx;
using Daldevik.Utility.Mvvm.ViewModels;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;


namespace Daldevik.Mvvm.Views
{
	/// <summary>
	/// Interaction logic for MainPage.xaml
	/// </summary>
	public partial class MainPage : UserControl
	{
		/// <summary>
		/// Wires the docked panel to the host application: global exception handlers, assembly
		/// resolution, and the drawing open and close events.
		/// </summary>
		string currentPlatFormDocument;
		public static MainPage Instance;
		public MainPageViewModel ViewModel { get; set; }
		public MainPage()
		{
			Instance = this;
			// Globals are set before InitializeComponent so that the XAML load can see them.
			WpfUtil.DefaultResourcePath = @"Mvvm/theme/Generic.xaml";
			Globals.HasSyncFeature = File.Exists(Path.Combine(FileUtility.GetAssemblyDirectoryPath(), @"..\Sync", "MelbeNix.Sync.exe"));
			Daldevik.Utility.Mvvm.ViewModels.ViewModel.MainDispatcher = this.Dispatcher;
			// The resolver is attached only while the XAML loads and is removed straight after.
			AppDomain.CurrentDomain.AssemblyResolve += WpfUtil.ResolveAssembly;

            WpfUtil.LoadResources(this);
            InitializeComponent();

			AppDomain.CurrentDomain.AssemblyResolve -= WpfUtil.ResolveAssembly;
		}
		#region Load and Initilaize
		public void Init()
		{
			WpfUtil.ExecutionDirectoryPaths.Add(FileUtility.GetAssemblyDirectoryPath());
			AppDomain.CurrentDomain.UnhandledException += ExceptionHandler.CurrentDomain_UnhandledException;
			TaskScheduler.UnobservedTaskException += ExceptionHandler.UnobservedException;
			Dispatcher.UnhandledException += ExceptionHandler.Application_DispatcherUnhandledException;
			// Removing before adding keeps the handler from being registered twice.
			AppDomain.CurrentDomain.AssemblyResolve -= WpfUtil.ResolveAssembly;
			AppDomain.CurrentDomain.AssemblyResolve += WpfUtil.ResolveAssembly;

			DataContext = ViewModel = new MainPageViewModel(this);
			PlatForm_InitializeEvents();
			// A default project is loaded only when no view is showing yet.
			if (ViewModel.CurrentView == null)
			{
				LoadDefaultProject();
			}

			AppDomain.CurrentDomain.AssemblyResolve -= WpfUtil.ResolveAssembly;
		}
		#endregion

		public void ReloadView(bool isShown)
		{
			try
			{
				// When the panel is hidden the markup rendering is cleared; when it is shown again
				// the summary is reloaded.
				if (!isShown)
				{
					ClearRender();
				}
				else
				{
					ViewModel?.IssueSummaryContext?.Reload();
				}

			}
			catch (System.Exception ex)
			{
				// Exceptions are logged and not rethrown, so a failed reload never escapes into
				// the host.
				Log.LogException(ex, Severity.Critical, "Undefined Exception", DebugLog.Release);
			}
		}
		public void ClearRender()
		{
			if (ViewModel == null)
				return;

			var issueCtrl = ViewModel.IssueSummaryContext?.IssueControlContext;
			issueCtrl?.ClearRender();
		}

		public async void ClearMainPage()
		{
			if (ViewModel != null)
			{
				ViewModel.Clean();
				ViewModel = null;
			}

			// The view model is cleaned before the database manager is disposed, then the temp
			// folders are cleared and the drawing events are unhooked.
			Globals.DBManager.Dispose();
			FileUtility.CleanTempFolders();
			await PlatForm_Clean();
			AppDomain.CurrentDomain.UnhandledException -= ExceptionHandler.CurrentDomain_UnhandledException;
			Dispatcher.UnhandledException -= ExceptionHandler.Application_DispatcherUnhandledException;
			AppDomain.CurrentDomain.AssemblyResolve -= WpfUtil.ResolveAssembly;
			TaskScheduler.UnobservedTaskException -= ExceptionHandler.UnobservedException;
		}

		void App_BeginQuit(ref bool Cancel)
		{
			// Once IsLocked is set, the drawing open and close handlers return early while the
			// application quits.
			Instance.ViewModel = null;
			Instance = null;
			ACADManager.IsLocked = true;
		}

		/// <summary>
		/// After a drawing closes, the issue list rechecks which of its pages are still open.
		/// </summary>
		void DwgClosed(object sender, Autodesk.AutoCAD.ApplicationServices.DocumentDestroyedEventArgs e)
		{
            if (ACADManager.IsLocked)
                return;

            var sView = Instance.ViewModel?.IssueSummaryInstance;

			if (sView != null && sView.ViewModel.CurrentView != null)
			{
				(sView.ViewModel.CurrentView.ViewModel as IssueControlViewModel)?.CheckViewPages();
			}
		}

		/// <summary>
		/// Hooked to DocumentActivated, so this runs whenever a drawing becomes the active one, not
		/// only when it is first opened.
		/// </summary>
		void DwgOpened(object sender, Autodesk.AutoCAD.ApplicationServices.DocumentCollectionEventArgs e)
		{
            if (ACADManager.IsLocked)
                return;

            var sView = Instance.ViewModel?.IssueSummaryInstance;

            if (sView != null && sView.ViewModel.CurrentView != null)
            {
                (sView.ViewModel.CurrentView.ViewModel as IssueControlViewModel)?.CheckViewPages();
            }
        }

		#region ACAD Platform

		private Task PlatForm_Clean()
		{
			Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentActivated -= DwgOpened;
			Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentDestroyed -= DwgClosed;
			return Task.CompletedTask;
		}

		private bool Platform_PreLoadDefaultProject()
		{
			return true;
		}
		public void LoadDefaultProject()
		{
			if (!Platform_PreLoadDefaultProject())
				return;
			if (ViewModel.CurrentView != null)
			{
				Core.Mvvm.Views.IssueSummaryView sViewplat = null;
				// While the settings view is on top, the first view on the stack is taken to be
				// the issue summary.
				if (ViewModel.CurrentView is SettingsView)
					sViewplat = ViewModel.ViewStack.First() as IssueSummaryView;
				else
					sViewplat = ViewModel.CurrentView as IssueSummaryView;
				var control = sViewplat.ViewModel.IssueControlContext;
				if (control != null)
				{
					control.SelectedModel = null;
					control.CheckViewPages();
				}
			}
			else
				ViewModel.LoadDefaults();
		}

		#endregion
	}
}
