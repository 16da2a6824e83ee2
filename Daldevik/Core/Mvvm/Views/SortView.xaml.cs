/*
 * Code-behind for a sort popup. On load it reuses IssueControlViewModel.LastSortViewModel, or
 * creates and initializes a new SortViewModel, then marks the items that match the stored sort
 * settings and becomes their DataContext. OK remembers this view model, closes the popup through
 * the parent's IssueControlViewModel, saves the chosen direction and field, and re-sorts; Close
 * only closes the popup.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.GraphicsSystem;
using Autodesk.AutoCAD.Windows;
using Autodesk.Windows;
using Daldevik.Core.Mvvm.ViewModels;
using Daldevik.Mvvm.ViewModels;
using Daldevik.Utility;
using Daldevik.Utility.Extensions;
using Daldevik.Utility.Mvvm.ViewModels;
using Daldevik.Utility.Mvvm.Views;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Control = System.Windows.Controls.Control;
using SortOrder = System.Windows.Forms.SortOrder;

namespace Daldevik.Core.Mvvm.Views
{
	/// <summary>
	/// Interaction logic for SortView.xaml
	/// </summary>
	public partial class SortView : UserControl
	{
		public SortView()
		{
			WpfUtil.LoadResources(this);
			InitializeComponent();

			Loaded += SortView_Loaded;
		}

		private void SortView_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				ViewModel = IssueControlViewModel.LastSortViewModel == null ? new SortViewModel() : IssueControlViewModel.LastSortViewModel;
				if (IssueControlViewModel.LastSortViewModel == null)
				{
					ViewModel.Init(null);
				}
				else
				{
					ViewModel = IssueControlViewModel.LastSortViewModel;
				}
				// An item is selected when its Message equals the stored SortOrder name or field
				// name, so messages must match those strings exactly.
				ViewModel.SortOrderItems.ForEach(o => o.Selected = o.Message == ViewModel.StoredSortSettings.Direction.ToString());
				ViewModel.SortFilterParameters.ForEach(o => o.Selected = o.Message == ViewModel.StoredSortSettings.ByName);
				ViewModel.UiView = this;
				DataContext = ViewModel;
			}
			catch (Exception exception)
			{
				// Load errors are logged as critical rather than rethrown, which can leave
				// DataContext unset.
				exception.LogException(Severity.Critical, "Undefined Exception", DebugLog.Release);
			}
		}

		public SortViewModel ViewModel { get; set; }

		private void btOK_Click(object sender, RoutedEventArgs e)
		{
			var issueControlVm = (Parent as FrameworkElement).DataContext as IssueControlViewModel;
			IssueControlViewModel.LastSortViewModel = this.ViewModel;
			issueControlVm.IsSortButtonOpened = false;
			// First throws if no item is selected in either list; the order Message is parsed into
			// SortOrder.
			var order = ViewModel.SortOrderItems.First(o => o.Selected).Message.ToEnum<SortOrder>();
			var filter = ViewModel.SortFilterParameters.First(o => o.Selected).Message;
			ViewModel.StoredSortSettings.ByName = filter;
			ViewModel.StoredSortSettings.Direction = order;
			ViewModel.StoredSortSettings.Save();
			issueControlVm.SortModels();
		}

		private void btClose_Click(object sender, RoutedEventArgs e)
		{
			(Parent as FrameworkElement).DataContext.As<IssueControlViewModel>().IsSortButtonOpened = false;
		}
	}
}
