using Daldevik.Mvvm.ViewModels;
using Daldevik.Utility;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Daldevik.Mvvm.Views
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : UserControl
    {
        /// <summary>
        /// MainPage.Instance must already exist, because the parent view model is read from it.
        /// </summary>
        public SettingsView()
        {
            WpfUtil.LoadResources(this);
            InitializeComponent();
            DataContext = ViewModel = new SettingsViewModel();
            ViewModel.ParentViewModel = MainPage.Instance.ViewModel;
            ViewModel.UiView = this;
            this.Loaded += SettingsView_Loaded;
        }

        /// <summary>
        /// Init runs on Loaded, after the visual tree exists, rather than in the constructor.
        /// </summary>
        private void SettingsView_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.Init(null);
        }

        public SettingsViewModel ViewModel { get; }
    }
}
