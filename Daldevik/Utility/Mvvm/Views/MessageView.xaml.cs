/*
 * Message dialog content used by AskUser: resources are loaded before InitializeComponent, then a
 * new MessageViewModel becomes both ViewModel and DataContext and receives this control as its
 * UiView.
 */
using Daldevik.Utility.Mvvm.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Daldevik.Utility.Mvvm.Views
{
    /// <summary>
    /// Interaction logic for MessageView.xaml
    /// </summary>
    public partial class MessageView : System.Windows.Controls.UserControl
    {
        public Daldevik.Utility.Mvvm.ViewModels.MessageViewModel ViewModel { get; private set; }
        public MessageView()
        {
            WpfUtil.LoadResources(this);
            this.InitializeComponent();
            this.DataContext = this.ViewModel = new MessageViewModel();

            this.ViewModel.UiView = this;
        }
    }
}
