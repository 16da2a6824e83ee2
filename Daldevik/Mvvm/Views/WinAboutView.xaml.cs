/*
 * Shows the About window with a nested view model holding the trademark text, the product name
 * with the assembly version, and the site address. The window is owned by the host's main window,
 * centred on screen and fixed in size. Its handlers open the stored site, close the window, report
 * the latest version or show the license dialog through Msg.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Diagnostics;
using System.Windows.Forms;
using Daldevik.Utility;
using RvtApiEx;
using WButton = System.Windows.Controls.Button;
using WTextBox = System.Windows.Controls.TextBox;
using Daldevik.Core.Mvvm.ViewModels;
using TextBox = System.Windows.Controls.TextBox;
using Daldevik.Utility.Mvvm.ViewModels;
using System.Runtime.CompilerServices;

namespace Daldevik.Mvvm.Views
{
    /// <summary>
    /// Interaction logic for WinAboutView.xaml
    /// </summary>
    public partial class WinAboutView : Window
    {
        public class WinAboutViewModel : ViewModel
        {
            public string SecondLine { get => GetValue<string>(); set => SetValue(value); }
            public string SiteAddress { get => GetValue<string>(); set => SetValue(value); }
            public string TradMark { get => GetValue<string>(); set => SetValue(value); }


            public WinAboutViewModel()
            {
                TradMark = "©2023 MelbeNix";
                // The version comes from FileUtility.GetAssemblyVersion, so it follows the built
                // assembly rather than a constant.
                SecondLine = "MelbeNix " + FileUtility.GetAssemblyVersion();
                SiteAddress = "https://www.vendor.example";
            }
        }
        public WinAboutViewModel ViewModel { get; private set; }

        public WinAboutView()
        {
            WpfUtil.LoadResources(this);
            InitializeComponent();

            Title = "About MelbeNix";
            // Owned by the host main window, so the dialog stays above it.
            WpfUtil.SetWPFOwnerWindowFor(Globals.MainWindowHandle, this);
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            ResizeMode = ResizeMode.NoResize;

            DataContext = ViewModel = new WinAboutViewModel();
            ViewModel.UiView = this;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Starts the stored SiteAddress rather than e.Uri, so the destination follows the view
            // model and not the hyperlink's own target.
            Process.Start(ViewModel.SiteAddress);
        }
        private void CloseView(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CheckUpdates(object sender, RoutedEventArgs e)
        {
            ViewModel.AlertUser("Latest Version", Msg.GetLatestVersion());
        }

        private void ShowLicenseDialog(object sender, RoutedEventArgs e)
        {
            Msg.ShowLicenseDialog();
        }
    }
}
