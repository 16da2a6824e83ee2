/*
 * Represents one recent project in the issue summary's project list. Init takes a FlProject and
 * shows its file name as Title and its full path as Message, and OpenProject opens the project at
 * that path.
 */
namespace Daldevik.Core.Mvvm.ViewModels
{
	using Daldevik.Core.Mvvm.Models;
	using Daldevik.Database.Abstracts;
	using Daldevik.Utility;
	using Daldevik.Utility.Extensions;
	using Daldevik.Utility.Mvvm.ViewModels;
	using Daldevik.Mvvm.Views;

	using MelbeNix.Licensing;

	using Microsoft.VisualStudio.PlatformUI;

	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Windows;
	using System.Windows.Input;
	using Daldevik.Core.Mvvm.Views;

	public class ProjectViewModel : ViewModel
	{
		public ProjectViewModel()
		{
			IsSelected = true;
			OpenProjectCommand = new DelegateCommand(OpenProject);
		}

		public bool IsSelected { get => GetValue<bool>(); set => SetValue(value); }

		#region Init

		public override void Init(AbsCore model)
		{
			base.Init(model);
			var p = model as FlProject;

			Title = Path.GetFileName(p.ProjectPath);
			Message = p.ProjectPath;
			IsSelected = true;
		}
		#endregion Init
		public ICommand OpenProjectCommand
		{
			get => GetValue<ICommand>("OpenProject");
			set => SetValue(value, "OpenProject");
		}
		public void OpenProject()
		{
			try
			{
				// Assumes the parent is an IssueSummaryViewModel whose view is an
				// IssueSummaryView; otherwise the null reference is caught below and logged.
				var pvm = this.ParentViewModel as IssueSummaryViewModel;
				var sv = pvm.UiView as IssueSummaryView;
				// The project dropdown is closed before any early return, so it closes even when
				// the license check fails.
				sv.ProjectListdropBt.IsChecked = false;
				if (CheckLicense() == false) return;
				// Nothing happens when Message already names the open database.
				if (Globals.DBManager.GetDbPath().EQ(Message)) return;
				if (File.Exists(Message))
				{
					MainPage.Instance.ViewModel.OpenFile(Message);
				}
				else
				{
					// A path that no longer exists is dropped from the parent's list so it is not
					// offered again.
					AlertUser("Project not Found", "Project has been Removed from Source");
					pvm.ProjectList.Remove(this);
				}
			}
			catch (Exception ex)
			{
				Log.LogException(ex, Severity.Critical, "Error {OpenProject}", DebugLog.Release);
			}
		}
	}
}
