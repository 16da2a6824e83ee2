/*
 * Tells a single left click from a double click on an issue card using a timer. A double click
 * opens the issue detail through the parent control's view model. A single click waits for the
 * timer to run out, then toggles the card's markup display if the selection has not changed. The
 * data context, parent view model and timer are captured when the behavior attaches and released
 * when it detaches. The behavior can also build a status popup, with a statuses context of its own
 * for this issue, placed at the mouse pointer.
 */
using Daldevik.Core.Mvvm.ModelViews;
using Daldevik.Core.Mvvm.ViewModels;
using Daldevik.Utility;
using Microsoft.VisualStudio.PlatformUI;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Border = System.Windows.Controls.Border;

namespace Daldevik.Mvvm.theme.Behaviors
{
    public class IssueCardBehavior : Behavior<Border>
    {
        /// <summary>
        /// Read once at attach. If the data context is not an IssueModelView, no handlers are
        /// hooked and no timer is created.
        /// </summary>
        private IssueModelView IssueModel;
        private IssueControlViewModel issueCtrl;
        /// <summary>
        /// Its interval is the double-click time. A first click starts it, and a second click or
        /// the elapsed handler stops it.
        /// </summary>
        private System.Timers.Timer timer;
        /// <summary>
        /// The selection at the moment of the mouse down. Timer_Elapsed compares against it so a
        /// late single click does not toggle a card after the selection has moved.
        /// </summary>
        private IssueModelView currentModel;

        protected override void OnAttached()
        {
            base.OnAttached();
            IssueModel = AssociatedObject.DataContext as IssueModelView;
            if (IssueModel is null)
            {
                return;
            }

            issueCtrl = IssueModel.GetParentViewModel<IssueControlViewModel>();
            AssociatedObject.MouseLeftButtonDown += AssociatedObject_MouseDown;
            timer = new System.Timers.Timer(Globals.DoubleClicktime);
            timer.Elapsed += Timer_Elapsed;
            AssociatedObject.MouseRightButtonUp += AssociatedObject_MouseRightButtonUp;
        }

        private void AssociatedObject_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private StackPanel GetCommandsSelection()
        {
            Button copyId = new Button();
            copyId.Command = new DelegateCommand(() =>
            {
                Clipboard.SetText(this.IssueModel.IssueData.AnnotID);
            });
            copyId.Content = "Copy Id";
            return new StackPanel()
            {
                Children =
                                {
                                    copyId
                                }
            };
        }

        private void ShowStatusSelection()
        {
            // Gives this issue its own clone of the shared statuses view model, so the popup works
            // on this issue rather than the shared instance.
            IssueModel.StatusesContext = StatusesViewModel.Instance.Clone(this.IssueModel);

            // The template is found by resource lookup from the card upward. The cast expects the
            // template's root to be a Control.
            Control statusPanel = (this.AssociatedObject.FindResource("StatusPanel") as DataTemplate).LoadContent() as Control;
            statusPanel.DataContext = IssueModel.StatusesContext;

            StackPanel stackPanel = new StackPanel();
            stackPanel.Background = Brushes.White;
            stackPanel.Children.Add(statusPanel);
            // The extra command row is added only when running on the machine with this name.
            if (Environment.MachineName == "DEV-WORKSTATION")
            {
                stackPanel.Children.Add(this.GetCommandsSelection());
            }

            Popup popup = new Popup();
            popup.Effect = new DropShadowEffect()
            {
                BlurRadius = 1,
                Color = Colors.DarkGray,
                ShadowDepth = 1,
                Direction = -45
            };
            popup.PlacementTarget = this.AssociatedObject;
            popup.Child = stackPanel;
            popup.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
            popup.IsOpen = true;
            // With StaysOpen false, clicking outside the popup closes it.
            popup.StaysOpen = false;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseLeftButtonDown -= AssociatedObject_MouseDown;
            AssociatedObject.MouseRightButtonUp -= AssociatedObject_MouseRightButtonUp;
            IssueModel = null;
            // The timer is null when attach returned early because the data context was not an
            // IssueModelView.
            if (timer is null)
            {
                return;
            }

            timer.Elapsed -= Timer_Elapsed;
            timer.Dispose();
            timer = null;
        }

        private void AssociatedObject_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks are ignored when there is no parent view model or while it is busy.
            if (issueCtrl == null)
                return;
            if (issueCtrl.IsBusy)
                return;
            currentModel = issueCtrl.SelectedModel;
            // Example with a double-click time of 500 ms: the first click has a count of 1 and
            // starts the timer. A second click within 500 ms has a count of 2, stops the timer and
            // opens the detail, so the single-click toggle never runs.
            if (e.ClickCount > 1)
            {
                timer.Stop();
                issueCtrl.OpenIssueDetail();
            }
            else
            {
                timer.Start();
            }
        }

        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // singleclick
            timer.Stop();
            // Runs on a timer thread once the interval passes. The toggle is skipped if another
            // model became selected after the click.
            if (issueCtrl.SelectedModel == this.currentModel)
            {
                this.IssueModel.DisplayMarkup = !this.IssueModel.DisplayMarkup;
            }
        }
    }
}
