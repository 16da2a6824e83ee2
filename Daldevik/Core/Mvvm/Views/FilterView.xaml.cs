/*
 * Code-behind for a filter panel that edits the issue filter held by its ancestor
 * IssueControlView's view model. On Loaded it takes the parent's LastFilterViewModel as both
 * DataContext and ViewModel, so edits persist across closing and reopening the panel. OK applies
 * and saves the conditions, and re-filters only if the current platform's stored conditions
 * changed.
 */
using System.Windows;
using System.Windows.Controls;
using Daldevik.Core.Mvvm.ViewModels;
using Daldevik.Utility;
using Daldevik.Utility.Extensions;
using Microsoft.VisualStudio.PlatformUI;

namespace Daldevik.Core.Mvvm.Views
{
    public partial class FilterView : UserControl
    {
        public FilterViewModel ViewModel;
        private IssueControlViewModel parentViewModel => this.FindAncestor<IssueControlView>()?.ViewModel;
        public FilterView()
        {
            WpfUtil.LoadResources(this);
            InitializeComponent();
           
            Loaded += FilterView_Loaded;
        }

        private void FilterView_Loaded(object sender, RoutedEventArgs e)
        {
            // parentViewModel is found through the visual tree, so this needs the panel to sit
            // inside an IssueControlView that has its view model set.
            DataContext = ViewModel = parentViewModel.LastFilterViewModel;
            ViewModel.UiView = this;
            // A hidden panel still gets its ViewModel and UiView wired, but Reload runs only when
            // it is visible.
            if (!IsVisible) return;

            ViewModel.Reload();

            this.InvalidateVisual();
        }

        private void btOK_Click(object sender, RoutedEventArgs e)
        {
            var pvm=this.parentViewModel;
            pvm.LastFilterViewModel = this.ViewModel;
            pvm.IsFilterButtonOpened = false;

            this.ViewModel.UpdateFilterConditions();

            // The platform's entry is read before and after Save so the comparison can tell
            // whether saving changed it.
            var originalConditions=Core.Mvvm.Models.Settings.Instance.FilterDic[Globals.PlatformType];

            this.ViewModel.SettingModel.Save();

            var newConditions = Core.Mvvm.Models.Settings.Instance.FilterDic[Globals.PlatformType];

            if(originalConditions!=newConditions)
                pvm.FilterModels();
        }

        private void btClose_Click(object sender, RoutedEventArgs e)
        {
            this.parentViewModel.IsFilterButtonOpened = false;
        }

        private void btDefault_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.SetDefaultFilter();
        }
    }
}
