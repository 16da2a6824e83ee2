/*
 * Code-behind for the snapshot panel; each time a non-null DataContext is set, it recomputes the
 * image zoomer's maximum zoom for the new content.
 */
using System.Windows;
using System.Windows.Controls;
using Daldevik.Core.Mvvm.ViewModels;
using Daldevik.Utility;
using Microsoft.VisualStudio.PlatformUI;

namespace Daldevik.Core.Mvvm.Views
{
    public partial class SnapShotView : UserControl
    {
        public SnapShotViewModel ViewModel;
        public SnapShotView()
        {
            WpfUtil.LoadResources(this);
           
            InitializeComponent();

            this.DataContextChanged += SnapShotView_DataContextChanged;
        }

        private void SnapShotView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A cleared DataContext skips the update.
            if (e.NewValue == null) return;

            this.imgZoomer.UpdateMaxZoom();
        }

    }


}
