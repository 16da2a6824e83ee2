/*
 * A zoomable page viewer whose ImgSource dependency property feeds an ImgZoomer; the control is
 * its own DataContext so the XAML binds to ImgSource. Toolbar handlers zoom out or in by 0.2
 * around the viewer's centre, fit the whole image, or zoom to the issue selected in
 * IssueController. Clean, also reached through Dispose, clears the source, zoomer, controller and
 * ImgButton descendants, then empties the control. Setting a non-null image makes it wait for the
 * image to load and recompute the maximum zoom.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Daldevik.Core.Mvvm.Models;
using Daldevik.Core.Mvvm.Views.Component;
using Daldevik.Utility;
using Daldevik.Utility.Extensions;
using Autodesk.AutoCAD;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

namespace Daldevik.Core.Mvvm.Views
{
    /// <summary>
    ///     Interaction logic for PdfViewer.xaml
    /// </summary>
    public partial class PdfViewer : UserControl, IDisposable
    {
        public Core.Mvvm.ViewModels.IssueControlViewModel IssueController;

        /// <summary>
        /// Registered under the name ImgSource, which the wrapper property below uses; with no
        /// metadata its default is null.
        /// </summary>
        public static readonly DependencyProperty ImgSourceprop =
            DependencyProperty.Register("ImgSource", typeof(ImageSource), typeof(PdfViewer));

        public ImageSource ImgSource
        {
            get => (ImageSource)GetValue(ImgSourceprop);
            set => SetValue(ImgSourceprop, value);
        }

        public PdfViewer()
        {
            WpfUtil.LoadResources(this);
           
            InitializeComponent();
            DataContext = this;
        }

        ~PdfViewer()
        {
        }

        public void Clean()
        {
            // Setting null raises OnPropertyChanged, which skips the wait for a null value.
            this.ImgSource = null;
            this.ImgZoomer.Clean();
            this.IssueController = null;
            foreach (var cleanable in this.FindDescendants<ImgButton>())
                cleanable.Clean(null, null);

            this.ClearDependencies();
            this.Content = null;
        }

        protected override async void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Matches any dependency property of type ImageSource, not only ImgSource. Clearing it
            // (Clean, Dispose) gives the image no source, so there is nothing to wait for.
            if (e.Property.PropertyType.Name == "ImageSource" && e.NewValue != null)
            {
                // Polls every 20 ms until the zoomer's image has a source, since max zoom depends
                // on the image size.
                while (ImgZoomer.Child.As<Image>().Source == null)
                    await Task.Delay(20);

                this.ImgZoomer.UpdateMaxZoom();
            }
        }

        private void bt_ZoomOut(object sender, RoutedEventArgs e)
        {
            // The viewer's centre, for example (400, 300) in an 800 by 600 viewer, is translated
            // into the zoomer child's coordinates before being passed as the zoom location.
            var loc = ImgZoomer.TranslatePoint(new Point(ActualWidth / 2, ActualHeight / 2), ImgZoomer.Child);
            ImgZoomer.ZoomToValue(-0.2, loc);
        }

        private void bt_ZoomToMarkup(object sender, RoutedEventArgs e)
        {
            // Without a controller or a selected issue the button does nothing.
            if (IssueController == null) return;
            if (IssueController.SelectedModel == null) return;

            IssueController.SelectedModel.ZoomToIssue(this.ImgZoomer);
        }

        private void bt_ZoomToPageWidth(object sender, RoutedEventArgs e)
        {
            // The rectangle spans the whole image from its origin, e.g. 1700 by 2200 for an image
            // of that size.
            var rect = new Rect(0, 0, ImgSource.Width, ImgSource.Height);
            ImgZoomer.ZoomToRectangle(rect);
        }

        private void bt_ZoomIn(object sender, RoutedEventArgs e)
        {
            var loc = ImgZoomer.TranslatePoint(new Point(ActualWidth / 2, ActualHeight / 2), ImgZoomer.Child);
            ImgZoomer.ZoomToValue(0.2, loc);
        }

        public void Dispose()
        {
            Clean();
        }
    }
}
