using Daldevik.Acad.Core.ACAD;
using Daldevik.Utility;
using Daldevik.Utility.Mvvm.ViewModels;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;
using System.Windows.Resources;
using System.Windows.Shell;

namespace Daldevik.Mvvm.Views
{
    /// <summary>
    /// Interaction logic for WinAboutView.xaml
    /// </summary>
    public partial class WinAboutView : Window
    {
        public WinAboutViewModel ViewModel { get; private set; }
        /// <summary>
        /// Shows product, version and trademark text, plus actions for the site link, update check
        /// and licence dialog.
        /// </summary>
        public WinAboutView()
        {
            WpfUtil.LoadResources(this);
            InitializeComponent();
            Title = $"About MelbeNix";



            // The host application's main window becomes the owner, so the window stays above it.
            WpfUtil.SetWPFOwnerWindowFor(ACADManager.MainWindowHandle, this);

            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ResizeMode = ResizeMode.NoResize;
            DataContext = ViewModel = new WinAboutViewModel();
            ViewModel.UiView = this;
        }


        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The link opens the view model's SiteAddress, not the Uri carried by the hyperlink.
            Process.Start(ViewModel.SiteAddress);
        }

        private void CloseView(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void CheckUpdates(object sender, RoutedEventArgs e)
        {
            // Msg.GetLatestVersion runs on the UI thread, and its result is shown in an alert.
            ViewModel.AlertUser("Latest Version", Msg.GetLatestVersion());
        }


        private void ShowLicenseDialog(object sender, RoutedEventArgs e)
        {
            Msg.ShowLicenseDialog();
        }

        public class WinAboutViewModel : ViewModel
        {

            #region Properties
            public string SecondLine
            {
                get { return GetValue<string>(); }
                set { SetValue(value); }
            }
            public string SiteAddress
            {
                get { return GetValue<string>(); }
                set { SetValue(value); }
            }
            public string TradMark
            {
                get { return GetValue<string>(); }
                set { SetValue(value); }
            }

            #endregion


            public WinAboutViewModel()
            {
                TradMark = "©2023 MelbeNix";
                // The second line shows the version of the running assembly.
                SecondLine = "MelbeNix " + FileUtility.GetAssemblyVersion();
                SiteAddress = "https://www.product-home.example";
            }
        }


    }
}
