using System.Windows.Controls;
using Daldevik.Core.Mvvm.ViewModels;
using Daldevik.Utility;

namespace Daldevik.Core.Mvvm.Views
{
    /// <summary>
    /// Lists family and type names; selecting one copies it to the clipboard.
    /// </summary>
    public partial class CopyDialogView : UserControl
    {
        public CopyDialogViewModel ViewModel { get; }

        public CopyDialogView()
        {
            WpfUtil.LoadResources(this);
            InitializeComponent();
            DataContext = ViewModel = new CopyDialogViewModel();
            ViewModel.UiView = this;
        }
    }
}
