/*
 * Routes each markup operation (issue type, display, blend, reload, clean, render, capture, show)
 * through Globals.PlatformType to its AutoCAD, Revit or standalone implementation, and holds the
 * AutoCAD versions. All AutoCAD work goes through one static ACADManager shared by every instance;
 * reading AcadOps erases the current render and replaces that manager with one bound to the
 * reading issue. Previews must call Platform_PrepareForPreview first, which renders the markup to
 * a temporary PNG at ImgPath when none exists, and display and show then work from that image.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Daldevik.Mvvm.Views;
using Daldevik.Acad.Core.ACAD;
using Daldevik.Core.Graphics;
using Daldevik.Core.Graphics.Models;
using Daldevik.Core.Mvvm.ViewModels;
using Daldevik.Core.Mvvm.Views;
using Daldevik.Database.Abstracts;
using Daldevik.Utility;
using Daldevik.Utility.Mvvm.ModelViews;
using Microsoft.VisualStudio.PlatformUI;
using PDFLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using static Daldevik.Utility.WpfUtil;
using Daldevik.Core.Mvvm.Models;
using Window = System.Windows.Window;
using Daldevik.Core.Mvvm.Attribes;
using Rect = System.Windows.Rect;
using Daldevik.Core.Mvvm.Views.Component;

#pragma warning disable CS0169
#pragma warning disable CS1591
#pragma warning disable CS0067
#pragma warning disable CS0414
#pragma warning disable VSTHRD200 // Use "Async" suffix in names of methods that return an awaitable type.

namespace Daldevik.Core.Mvvm.ModelViews
{
    public partial class IssueModelView : ModelView, IStatutable
    {
        private void Platform_UpdateIssueType_Acad()
        {
            // AutoCAD issues are markups only; family placement stays off.
            IsFamilyPlaceType = false;
            IsMarkuptype = true;
        }
        /// <summary>
        /// Static, so one manager serves all issues: whichever issue last read AcadOps owns it
        /// until Clean_Acad sets it back to null.
        /// </summary>
        public static ACADManager _acadOps;

        public void Platform_DisplayMarkup_Acad()
        {
            // Reuses the shared manager when one exists; only when it is null does the AcadOps
            // getter erase and build a new one.
            _acadOps = _acadOps ?? AcadOps;
            // Assigns first, then tests: DisplayMarkup becomes true only if the global switch and
            // the issue's own flag are both true. When it is true but the image file is missing,
            // the method returns without displaying or erasing anything.
            if (DisplayMarkup = SwitchesViewModel.GetDisplayState() && DisplayMarkup)
            {
                if (!string.IsNullOrEmpty(ImgPath) && File.Exists(ImgPath))
                {
                    _acadOps.DisplayMarkup();
                    return;
                }
            }
            else
            {
                _acadOps.Erase();
            }
        }

        public void Platform_BlendMarkup_Acad()
        {
            // Expects _acadOps to be set already by a display, capture or show call.
            _acadOps.DisplayMarkup();
        }

        private void PlatformID_Initialize()
        {
        }

        private void Platform_Reload_Acad()
        {
        }

        private void Clean_Acad()
        {
            // Null-conditional, so cleaning an issue that never touched AutoCAD does nothing; the
            // field is cleared so the next access builds a fresh manager.
            _acadOps?.Clean();
            _acadOps = null;
        }
        public void Platform_RenderClean_Acad()
        {
            _acadOps?.Erase();
        }
        public bool Platform_PrepareForPreview()
        {
            // Returns true only when the sheet check passes and no sheet is missing, so callers
            // skip showing when it returns false.
            if (IssueData.PageModel.Platform_CheckSheetAvailability())
            {
                if (IssueData.PageModel.IsMissingSheet)
                {
                    return false;
                }
                // Renders only if there is no usable image, so repeated previews reuse the same
                // temporary file.
                if (string.IsNullOrEmpty(ImgPath) || !File.Exists(ImgPath))
                {
                    Platform_Render();
                }
                return true;
            }
            return false;
        }

        public void Platform_Render_Acad()
        {
            Bitmap bitmap = null;
            if (!IsGroupRender)
            {
                // A single issue renders only its own annotation; a group renders all child
                // issues' annotations on one page image, with different size arguments (10,10
                // versus 2,2).
                bitmap = PDFLibWrapper.Render(IssueData.AnnotationNET, 10, 10);
            }
            else
            {
                bitmap = IssueData.PageModel.Render(Issues.Select(o => o.IssueData.AnnotationNET), 2, 2);
            }
            // On a failed render the issue is marked unknown and saved via Update, and ImgPath
            // keeps its previous value.
            if (bitmap == null)
            {
                IssueData.IsUnknownIssue = true;
                IssueData.Update();
                return;
            }
            // Each render writes a new temporary PNG, and the bitmap is disposed once saved.
            ImgPath = FileUtility.GetTempFile(Folders.Images, FileExtension.png);
            bitmap.Save(ImgPath);
            bitmap.Dispose();
        }

        public async Task<Bitmap> Platform_CaptureImage_Acad()
        {
            // Marked async without awaiting, so it runs synchronously; any error alerts the user,
            // is logged and yields null.
            try
            {
                _acadOps = _acadOps ?? AcadOps;
                return _acadOps.CaptureView();
            }
            catch (Exception e)
            {
                ParentViewModel.AlertUser("Error", "Error Capturing Image");
                Log.LogException(e);
            }
            return null;
        }
        public ACADManager AcadOps
        {
            get
            {
                // Reading this property has side effects: it erases whatever the current manager
                // drew, then replaces the shared field, so it should not be read just to inspect
                // it.
                Platform_RenderClean();
                return _acadOps = new ACADManager(this);
            }
        }

        private async Task Plateform_ShowMarkup_Acad()
        {
            try
            {
                // Does nothing when the sheet is unavailable or missing; exceptions are logged as
                // critical and not rethrown.
                if (!Platform_PrepareForPreview())
                {
                    return;
                }
                AcadOps.ShowMarkup();
            }
            catch (Exception e)
            {
                Log.LogException(e, Severity.Critical, "Undefined Exception", DebugLog.Release);
            }
        }

        #region Platform
        /// <summary>
        /// The standalone app places no families, like AutoCAD.
        /// </summary>
        private void Platform_UpdateIssueType()
        {
            switch (Globals.PlatformType)
            {
                // Unknown platforms fall back to the AutoCAD flags.
                case Platform.ACAD: Platform_UpdateIssueType_Acad(); break;
                case Platform.REVIT: Platform_UpdateIssueType_Revit(); break;
                default: Platform_UpdateIssueType_Acad(); break;
            }
        }

        public void Platform_DisplayMarkup()
        {
            // Platforms other than AutoCAD and Revit do nothing here and in the blend, reload and
            // render-clean dispatchers.
            switch (Globals.PlatformType)
            {
                case Platform.ACAD: Platform_DisplayMarkup_Acad(); break;
                case Platform.REVIT: Platform_DisplayMarkup_Revit(); break;
            }
        }

        public void Platform_BlendMarkup()
        {
            switch (Globals.PlatformType)
            {
                case Platform.ACAD: Platform_BlendMarkup_Acad(); break;
                case Platform.REVIT: Platform_BlendMarkup_Revit(); break;
            }
        }

        public void Platform_Reload()
        {
            switch (Globals.PlatformType)
            {
                case Platform.ACAD: Platform_Reload_Acad(); break;
                case Platform.REVIT: Platform_Reload_Revit(); break;
            }
        }

        public override void Clean()
        {
            switch (Globals.PlatformType)
            {
                case Platform.ACAD: Clean_Acad(); break;
                case Platform.REVIT: Clean_Revit(); break;
                // Only this branch deletes the image file and clears ImgBin and ImgPath; the host
                // branches delegate cleanup.
                default:
                    FileUtility.Delete(ImgPath);
                    ImgBin = null;
                    ImgPath = null;
                    break;
            }
        }

        public void Platform_RenderClean()
        {
            switch (Globals.PlatformType)
            {
                case Platform.ACAD: Platform_RenderClean_Acad(); break;
                case Platform.REVIT: Platform_RenderClean_Revit(); break;
            }
        }

        /// <summary>
        /// The standalone app renders the markup image like Revit, at twice the PDF size.
        /// </summary>
        public void Platform_Render()
        {
            switch (Globals.PlatformType)
            {
                case Platform.ACAD: Platform_Render_Acad(); break;
                case Platform.REVIT: Platform_Render_Revit(); break;
                default: Platform_Render_Revit(); break;
            }
        }

        public Task<Bitmap> Platform_CaptureImage()
        {
            switch (Globals.PlatformType)
            {
                case Platform.ACAD: return Platform_CaptureImage_Acad();
                case Platform.REVIT: return Platform_CaptureImage_Revit();
                // The standalone capture is synchronous, so its bitmap is wrapped in an already
                // completed task.
                default: return Task.FromResult(Platform_CaptureImage_SA());
            }
        }

        /// <summary>
        /// The standalone app's view is its PDF viewer (the summary's ImgZoomer), copied from the
        /// screen as the hosts copy theirs.
        /// </summary>
        private Bitmap Platform_CaptureImage_SA()
        {
            var viewer = GetParentViewModel<IssueSummaryViewModel>().ImgZoomerControl;
            // WPF sizes are device-independent, so they are scaled to pixels; for example an
            // 800×600 viewer at scale 1.5 gives a 1200×900 bitmap.
            var scale = Daldevik.Utility.Extensions.ImageEx.GetDPIScale(viewer);
            // Top-left corner in screen pixels; WPF's PointToScreen throws if the viewer is not
            // shown on screen.
            var corner = viewer.PointToScreen(new System.Windows.Point(0, 0));
            var bitmap = new Bitmap((int)(viewer.ActualWidth * scale.X), (int)(viewer.ActualHeight * scale.Y));
            using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
                graphics.CopyFromScreen((int)corner.X, (int)corner.Y, 0, 0, bitmap.Size);
            return bitmap;
        }

        /// <summary>
        /// In the standalone app the PDF viewer zooms to the markup (IssueControlViewModel.ZoomToMarkup).
        /// </summary>
        private Task Plateform_ShowMarkup()
        {
            switch (Globals.PlatformType)
            {
                case Platform.ACAD: return Plateform_ShowMarkup_Acad();
                case Platform.REVIT: return Plateform_ShowMarkup_Revit();
                // Gives callers a task they can await the same way on every platform.
                default: return Task.CompletedTask;
            }
        }
        #endregion
    }
}
