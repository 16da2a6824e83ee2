namespace Daldevik
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Interop;

    /// <summary>
    /// The standalone window: hosts MainPage, owns the dialogs, initializes the page once shown.
    /// </summary>
    public partial class MainWindow : Window
    {
        private bool _initialized;

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            Globals.MainWindowHandle = new WindowInteropHelper(this).Handle;
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (_initialized)
                return;
            _initialized = true;
            mainPage.Init();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            mainPage.ClearMainPage();
        }
    }
}
