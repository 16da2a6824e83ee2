/*
 * Code-behind for the issue detail panel, which creates its own IssueDetailViewModel and gives it
 * this view and the PDF viewer. Double-clicking the inner zoomer zooms to the selected issue, and
 * resizing the view copies its width to MainPage's view model. Handlers go through
 * WeakEventManager, so their sources hold no strong reference to the view; the view model's
 * CleanEvent removes them, cleans each ICleanable descendant and empties the view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Daldevik.Core.Mvvm.Models;
using Daldevik.Core.Mvvm.ModelViews;
using Daldevik.Core.Mvvm.ViewModels;
using Daldevik.Core.Mvvm.Views.Component;
using Daldevik.Mvvm.Views;
using Daldevik.Utility;
using Daldevik.Utility.Extensions;
using Daldevik.Utility.Mvvm;
using Microsoft.VisualStudio.PlatformUI;

namespace Daldevik.Core.Mvvm.Views
{
    public partial class IssueDetailView : UserControl
    {
        public IssueDetailViewModel ViewModel => this.DataContext as IssueDetailViewModel;


        public IssueDetailView()
        {
            WpfUtil.LoadResources(this);
            
            InitializeComponent();

            // DataContext must be set first, because ViewModel reads it back by cast on the next
            // lines.
            this.DataContext = new IssueDetailViewModel();
            ViewModel.UiView = this;

            ViewModel.PdfViewControl = this.ImgZoomer;

            WeakEventManager<ImageZoomer, EventArgs>.AddHandler(this.ImgZoomer.ImgZoomer, "DoubleClick", ImgZoomerControl_DoubleClick);

            WeakEventManager<IssueDetailView, SizeChangedEventArgs>.AddHandler(this, "SizeChanged", IssueDetailView_SizeChanged);
            WeakEventManager<IssueDetailViewModel, EventArgs>.AddHandler(ViewModel, "CleanEvent", ViewModel_CleanEvent);
        }

        ~IssueDetailView()
        {
        }

        private void ViewModel_CleanEvent(object sender, EventArgs e)
        {
            WeakEventManager<IssueDetailView, SizeChangedEventArgs>.RemoveHandler(this, "SizeChanged", IssueDetailView_SizeChanged);
            WeakEventManager<ImageZoomer, EventArgs>.RemoveHandler(this.ImgZoomer.ImgZoomer, "DoubleClick", ImgZoomerControl_DoubleClick);

            foreach (var cleanable in this.FindDescendants<ICleanable>())
                cleanable.Clean(null, null);

            // The CleanEvent handler is removed only after the descendants are cleaned, and before
            // ClearDependencies and clearing Content tear the view down.
            WeakEventManager<IssueDetailViewModel, EventArgs>.RemoveHandler(this.ViewModel, "CleanEvent", ViewModel_CleanEvent);
            this.ClearDependencies();
            this.Content = null;
        }

        void ImgZoomerControl_DoubleClick(object sender, EventArgs e)
        {
            // Does nothing when no issue is selected.
            if (this.ViewModel.SelectedModel != null)
                this.ViewModel.SelectedModel.ZoomToIssue(this.ImgZoomer.ImgZoomer);
        }


        void IssueDetailView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Unlike IssueControlView, the full width is passed with nothing subtracted.
            MainPage.Instance.ViewModel.Width = e.NewSize.Width;
        }

        private void ListBoxEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking a snapshot row marks its item view model Selected; the Grid's DataContext
            // is expected to be a SnapShotItemModelView.
            var modelview = (sender as Grid)?.DataContext as SnapShotItemModelView;
            modelview.Selected = true;
        }
    }
}
