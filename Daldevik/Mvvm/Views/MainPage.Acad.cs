/*
 * Adds platform wiring to MainPage: the dispatchers switch on Globals.PlatformType to an AutoCAD
 * or Revit variant. Unlisted platforms get a completed task or true. Under AutoCAD, activating or
 * destroying a drawing makes the current issue view recheck its view pages. The application's quit
 * event detaches the shared page instance and sets ACADManager.IsLocked, so both document handlers
 * return early afterwards.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Daldevik.Acad.Core.ACAD;
using Daldevik.Core.Mvvm.ViewModels;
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
		void App_BeginQuit(ref bool Cancel)
		{
			// ViewModel is cleared before Instance is nulled, because the reverse order would
			// leave no way to reach it. IsLocked then keeps DwgClosed and DwgActivated from
			// reading the null Instance while drawings close during shutdown.
			Instance.ViewModel = null;
			Instance = null;
			ACADManager.IsLocked = true;
		}

		void DwgClosed(object sender, Autodesk.AutoCAD.ApplicationServices.DocumentDestroyedEventArgs e)
		{
            if (ACADManager.IsLocked)
                return;

            // The null-conditional covers a page with no view model. Only a current view whose
            // DataContext is an IssueControlViewModel gets CheckViewPages; other content is
            // ignored.
            var sView = Instance.ViewModel?.IssueSummaryInstance;

			if (sView != null && sView.ViewModel.CurrentView != null)
			{
				(sView.ViewModel.CurrentView.DataContext as IssueControlViewModel)?.CheckViewPages();
			}
		}

		void DwgActivated(object sender, Autodesk.AutoCAD.ApplicationServices.DocumentCollectionEventArgs e)
		{
            if (ACADManager.IsLocked)
                return;

            // Same path as DwgClosed, run when a drawing becomes the active document.
            var sView = Instance.ViewModel?.IssueSummaryInstance;

            if (sView != null && sView.ViewModel.CurrentView != null)
            {
                (sView.ViewModel.CurrentView.DataContext as IssueControlViewModel)?.CheckViewPages();
            }
        }

		#region Platform
		private void PlatForm_InitializeEvents()
		{
			switch (Globals.PlatformType)
			{
				case Platform.ACAD: PlatForm_InitializeEvents_Acad(); break;
				case Platform.REVIT: PlatForm_InitializeEvents_Revit(); break;
			}
		}

		private Task PlatForm_Clean()
		{
			switch (Globals.PlatformType)
			{
				case Platform.ACAD: return PlatForm_Clean_Acad();
				case Platform.REVIT: return PlatForm_Clean_Revit();
				// Unlisted platforms yield a completed task, so callers can await the result
				// without a branch.
				default: return Task.CompletedTask;
			}
		}

		private bool Platform_PreLoadDefaultProject()
		{
			switch (Globals.PlatformType)
			{
				case Platform.ACAD: return Platform_PreLoadDefaultProject_Acad();
				case Platform.REVIT: return Platform_PreLoadDefaultProject_Revit();
				default: return true;
			}
		}
		#endregion

		#region ACAD Platform

		private void PlatForm_InitializeEvents_Acad()
		{
			Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentActivated += DwgActivated;
			Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentDestroyed += DwgClosed;
			((Autodesk.AutoCAD.Interop.AcadApplication)Autodesk.AutoCAD.ApplicationServices.Core.Application.AcadApplication).BeginQuit += App_BeginQuit;
		}

		private Task PlatForm_Clean_Acad()
		{
			// Uses the same method groups added in PlatForm_InitializeEvents_Acad, so each removal
			// matches the earlier subscription.
			Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentActivated -= DwgActivated;
			Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentDestroyed -= DwgClosed;
			return Task.CompletedTask;
		}

		private bool Platform_PreLoadDefaultProject_Acad()
		{
			return true;
		}

		#endregion
	}
}
