using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;
using Daldevik.Core.Mvvm.ModelViews;
using Daldevik.Rvt.APIUtility;
using Daldevik.Rvt.Core.Revit;
using Daldevik.Utility;
using Daldevik.Utility.Extensions;
using Daldevik.Utility.Mvvm.ModelViews;
using RvtApiEx;
using RvtApiEx.Extension;

namespace Daldevik.Core.Graphics
{
    /// <summary>
    /// Drives the TransientWPF overlay: the selected issue's rendered image laid over the Revit
    /// view where the markup sits on the sheet. The window covers only the markup's rectangle, and
    /// it follows the view's zoom and pan, checked on each Idling.
    /// </summary>
    public class WpfTransientViewModel : ModelView
    {
        IssueModelView _issueModel;

        /// <summary>
        /// The zoom corners the overlay was last placed for.
        /// </summary>
        IList<XYZ> _corners;

        /// <summary>
        /// The issue's rendered image (IssueModelView.ImgPath, read into memory so the file can be
        /// deleted while shown).
        /// </summary>
        public ImageSource Image
        {
            get => GetValue<ImageSource>();
            set => SetValue(value);
        }

        /// <summary>
        /// Setting it shows that issue's image at once, placed from the title block as last
        /// measured.
        /// </summary>
        public IssueModelView IssueModel
        {
            get => _issueModel;
            set
            {
                _issueModel = value;
                Image = value?.ImgPath.ToImageSource();
                UpdateRendering();
            }
        }

        /// <summary>
        /// Revit takes event subscriptions only in API context, so they go through RvtCommand.
        /// </summary>
        public void InitializeEvents()
        {
            TaskDelay.DontWait(RvtApi.RvtSys.RvtCommand.Execute("register Idling",
                t => RvtApi.UiApp.Idling += UiApp_Idling, TransactionKind.WithoutTransaction));
            ((Window)UiView).Closed += Window_Closed;
        }

        /// <summary>
        /// Measures the title block again in the view's current zoom (SheetBlock.Update).
        /// </summary>
        public void ResetViewCorners()
        {
            _corners = RvtApi.UiDoc?.ActiveGraphicalView?.GetUiView()?.GetZoomCorners();
            _issueModel?.IssueData?.PageModel?.TitleBlockModel?.Update();
        }

        /// <summary>
        /// Places the window on the markup: the view window's screen corner, plus the title block's
        /// offset in it, plus the markup's offset in the title block (PDF points scaled by the
        /// block's pixels per point), turned into WPF units. Hidden while there is nothing to place.
        /// </summary>
        public void UpdateRendering()
        {
            var window = UiView as Window;
            var page = _issueModel?.IssueData?.PageModel;
            var block = page?.TitleBlockModel;
            var view = RvtApi.UiDoc?.ActiveGraphicalView?.GetUiView();
            if (window == null)
                return;
            if (block == null || view == null || block.ScaledWidth <= 0 || page.PdfTitleBlockWidth <= 0)
            {
                window.Hide();
                return;
            }

            var rect = view.GetWindowRectangle();
            var dpi = RevitManager.GetDpiScale();
            double sx = block.ScaledWidth / page.PdfTitleBlockWidth * block.ZoomValue;
            double sy = block.ScaledHeight / page.PdfTitleBlockHeight * block.ZoomValue;
            var markup = _issueModel.WpfRectangle;

            window.Left = (rect.Left + block.Left + markup.X * sx) * dpi.X;
            window.Top = (rect.Top + block.Top + markup.Y * sy) * dpi.Y;
            window.Width = Math.Max(1, markup.Width * sx * dpi.X);
            window.Height = Math.Max(1, markup.Height * sy * dpi.Y);
            if (!window.IsVisible)
                window.Show();
        }

        /// <summary>
        /// Places the overlay again when the view was zoomed or panned since the last placement.
        /// </summary>
        private void UiApp_Idling(object sender, IdlingEventArgs e)
        {
            try
            {
                var corners = RvtApi.UiDoc?.ActiveGraphicalView?.GetUiView()?.GetZoomCorners();
                if (corners == null || (_corners != null && corners.Zip(_corners, (a, b) => a.IsAlmostEqualTo(b)).All(o => o)))
                    return;
                ResetViewCorners();
                UpdateRendering();
            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Warning, "Error {Transient overlay}", DebugLog.Release);
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Clean();
        }

        /// <summary>
        /// Stops following the view and lets go of the issue.
        /// </summary>
        public override void Clean()
        {
            if (RvtApi.UiApp != null)
                TaskDelay.DontWait(RvtApi.RvtSys.RvtCommand.Execute("unregister Idling",
                    t => RvtApi.UiApp.Idling -= UiApp_Idling, TransactionKind.WithoutTransaction));
            _issueModel = null;
            base.Clean();
        }
    }
}
