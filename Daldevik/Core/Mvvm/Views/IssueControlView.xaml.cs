/*
 * Code-behind for the issue list host, whose view model comes from DataContext. It keeps
 * MainPage's view model Width at 15 less than the list width, updated when the list resizes and
 * whenever the control becomes visible. These handlers stay attached until the view model raises
 * CleanEvent, which detaches them along with itself; Clean asks the view model to clean, then
 * clears the control's dependencies.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Daldevik.Core.Mvvm.ViewModels;
using Daldevik.Mvvm.Views;
using Daldevik.Utility;
using Daldevik.Utility.Extensions;
using Daldevik.Utility.Mvvm;

namespace Daldevik.Core.Mvvm.Views
{
    public partial class IssueControlView : UserControl, ICleanable
    {
        public IssueControlViewModel ViewModel => this.DataContext as IssueControlViewModel;
        public IssueControlView()
        {
            WpfUtil.LoadResources(this);
           
            InitializeComponent();

            Loaded+=IssueControlView_Loaded;
            this.issueListCtrl.SizeChanged += IssueList_SizeChanged;
            this.IsVisibleChanged+=IssueControlView_IsVisibleChanged;
        }

        private void IssueControlView_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing before adding keeps a single subscription when Loaded fires again, such as
            // after the control is re-added to the tree.
            this.ViewModel.CleanEvent -= ViewModel_CleanEvent;
            this.ViewModel.CleanEvent += ViewModel_CleanEvent;

        }

        ~IssueControlView()
        {
        }

        private void ViewModel_CleanEvent(object sender, EventArgs e)
        {
            this.issueListCtrl.SizeChanged-=IssueList_SizeChanged;
            this.IsVisibleChanged -= IssueControlView_IsVisibleChanged;
            this.ViewModel.CleanEvent -= ViewModel_CleanEvent;
        }

        private void IssueControlView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Only becoming visible updates the width; hiding keeps the last value. Errors are
                // logged as critical instead of escaping the event handler.
                if ((bool)e.NewValue == false) return;

                // Example: an ActualWidth of 815 sets Width to 800.
                MainPage.Instance.ViewModel.Width = this.ActualWidth-15;
            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Undefined Exception", DebugLog.Release);
            }
        }

        void IssueList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            MainPage.Instance.ViewModel.Width = e.NewSize.Width-15;
        }

        public void ScrollItemToCenter()
        {
            WpfUtil.ScrollToCenterOfView(issueListCtrl, issueListCtrl.SelectedItem);
        }
        public void Clean(object sender, EventArgs e)
        {
            // ViewModel is null when DataContext is not an IssueControlViewModel, hence the
            // null-conditional call.
            ViewModel?.Clean();
            this.ClearDependencies();
        }
    }



}
