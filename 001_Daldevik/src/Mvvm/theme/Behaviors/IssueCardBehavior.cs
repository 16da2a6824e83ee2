using Autodesk.AutoCAD.ApplicationServices.Core;
using Daldevik.Core.Mvvm.ModelViews;
using Daldevik.Core.Mvvm.ViewModels;
using Daldevik.Utility;
using Daldevik.Utility.Extensions;
using Daldevik.Utility.Mvvm.ViewModels;
using Microsoft.VisualStudio.PlatformUI;
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Daldevik.Mvvm.theme.Behaviors
{
	/// <summary>
	/// Tells a single click from a double click on an issue card, so a double click opens the issue
	/// detail and a single click toggles markup display.
	/// </summary>
	public class IssueCardBehavior : Behavior<Border>
	{
		private IssueModelView IssueModel;
		private IssueControlViewModel issueCtrl;
		private Timer timer;
		IssueModelView currentModel;

		protected override void OnAttached()
		{
            base.OnAttached();
			IssueModel = AssociatedObject.DataContext as IssueModelView;
			// Without an issue model no handlers or timer are set up, so the card does not respond
			// to clicks.
			if (IssueModel == null)
				return;
            issueCtrl = IssueModel.GetParentViewModel<IssueControlViewModel>();
			AssociatedObject.MouseLeftButtonDown += this.AssociatedObject_MouseDown;
			// The timer interval is the double-click window; a single click only acts if no second
			// click arrives before it elapses.
			timer = new Timer(Globals.DoubleClicktime);
			timer.Elapsed += Timer_Elapsed;
			AssociatedObject.MouseRightButtonUp += this.AssociatedObject_MouseRightButtonUp;

		}
		private void AssociatedObject_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
		}

		StackPanel GetCommandsSelection()
        {

			Button btn = new Button();
			btn.Command = new DelegateCommand(delegate
			{
				System.Windows.Clipboard.SetText(IssueModel.IssueData.AnnotID);

				return;
			}) ;

			btn.Content = "Copy Id";

			var content = new StackPanel()
			{
				Children = { btn }
			};

			return content;


		}

        private void ShowStatusSelection()
        {
			// Each popup gets its own clone of the status list, bound to this issue.
			IssueModel.StatusesContext = StatusesViewModel.Instance.Clone(IssueModel);
            var dt = AssociatedObject.FindResource("StatusPanel") as DataTemplate;
			var content = dt.LoadContent() as Control;
			content.DataContext = IssueModel.StatusesContext;

			var grid = new StackPanel()
			{
				Background = Brushes.White,
			};


			grid.Children.Add(content);
			if (Environment.MachineName == "DEV-WORKSTATION")
				grid.Children.Add(GetCommandsSelection());

			Popup pop = new Popup();
			pop.Effect = new DropShadowEffect() { BlurRadius = 1, Color = Colors.DarkGray, ShadowDepth = 1, Direction = -45 };
			pop.PlacementTarget = AssociatedObject;
			pop.Child = grid;
			pop.Placement = PlacementMode.MousePoint;
			pop.IsOpen = true;
			// With StaysOpen false the popup closes as soon as the user clicks outside it.
			pop.StaysOpen = false;

		}

		protected override void OnDetaching()
		{
            base.OnDetaching();
			AssociatedObject.MouseLeftButtonDown -= this.AssociatedObject_MouseDown;
			AssociatedObject.MouseRightButtonUp -= this.AssociatedObject_MouseRightButtonUp;
			IssueModel = null;
			if (timer != null)
			{
				timer.Elapsed -= Timer_Elapsed;
				timer.Dispose();
				timer = null;
			}
		}

        private void AssociatedObject_MouseDown(object sender, MouseButtonEventArgs e)
        {
			if (issueCtrl == null)
				return;
			if (issueCtrl.IsBusy)
				return;
			// The selection is remembered so the delayed toggle can be skipped if the selection
			// changes before the timer elapses.
			currentModel = issueCtrl.SelectedModel;
			if(e.ClickCount >1)
            {
				// A double click cancels the pending single-click toggle.
				timer.Stop();
				issueCtrl.OpenIssueDetail();
				return;
            }
			timer.Start();
		}

		/// <summary>
		/// This runs on a thread-pool thread rather than the UI thread.
		/// </summary>
		private void Timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			timer.Stop();
			if (issueCtrl.SelectedModel == currentModel)
                IssueModel.DisplayMarkup = !IssueModel.DisplayMarkup;
		}
    }
}
