/*
 * Builds the settings page: it loads shared resources, creates a SettingsViewModel linked to the
 * MainPage instance's view model and to this control, and defers the view model's Init until the
 * control's Loaded event.
 */
using System.Windows.Controls;
using Daldevik.Mvvm.ViewModels;
using System.Windows;

namespace Daldevik.Mvvm.Views
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : UserControl
    {
        public SettingsViewModel ViewModel { get; }

        public SettingsView()
        {
            Utility.WpfUtil.LoadResources(this);
            InitializeComponent();

            DataContext = ViewModel = new SettingsViewModel();
            ViewModel.ParentViewModel = MainPage.Instance.ViewModel;
            ViewModel.UiView = this;
            Loaded += SettingsView_Loaded;
            
        }
        private void SettingsView_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.Init(null);
        }
    }
}
