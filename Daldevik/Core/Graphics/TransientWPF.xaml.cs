/*
 * Builds a WPF window that loads shared resources, becomes owned by the host application's main
 * window, binds a new view model that holds a reference back to it, and then shows itself.
 */
using RvtApiEx;
using System.Windows;
using Daldevik.Utility;

namespace Daldevik.Core.Graphics
{
    public partial class TransientWPF : Window
    {
        public WpfTransientViewModel ViewModel { get; private set; }

        public TransientWPF()
        {
            WpfUtil.LoadResources(this);

            InitializeComponent();

            WpfUtil.SetWPFOwnerWindowFor(RvtApi.UcApp.MainWindowHandle, this);

            DataContext = ViewModel = new WpfTransientViewModel();
            ViewModel.UiView = this;
            this.ShowInTaskbar = false;
            ViewModel.InitializeEvents();

            // Show is modeless, so constructing an instance displays the window and returns at
            // once.
            Show();
        }

        ~TransientWPF()
        {
        }
    }
}
