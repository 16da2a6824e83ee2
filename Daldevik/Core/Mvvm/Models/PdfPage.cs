/*
 * Represents one page of a PDF document as a database row and links it to a Revit sheet. The page
 * is parsed lazily for its label and size. It is rendered to temporary images registered in
 * DocumentModel.Images, and matched to a ViewSheet by id or by sheet number within its name.
 * EvaluateTitleBlockOffset measures the drawn area by cropping the white border of a render.
 * PrepareForReview and TranslatePDFPointToRevit then map PDF coordinates onto the sheet using the
 * ratio of the Revit title block's bounding box to that area. The title block model is cached
 * until the document closes or Reload clears it.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Daldevik.Core.Graphics;
using Daldevik.Core.Graphics.Models;
using Daldevik.Core.Mvvm.Attribes;
using Daldevik.Core.Mvvm.ModelViews;
using Daldevik.Database;
using Daldevik.Database.Abstracts;
using Daldevik.Database.Attribs;
using Daldevik.Database.SQLite;
using SQLite;
using Daldevik.Rvt.APIUtility;
using Daldevik.Utility;
using Daldevik.Utility.Extensions;
using Newtonsoft.Json;
using PDFLib;
using RvtApiEx;
using RvtApiEx.Extension;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Xml.Linq;
using Window = System.Windows.Window;
using Point = System.Windows.Point;
using Log = Daldevik.Utility.Log;

namespace Daldevik.Core.Mvvm.Models
{
    public partial class PdfPage : AbsCore
    {
        #region Binding

        /// <summary>
        /// Set by GetRelatedViewSheet after a name match. While it is null, lookups fall back to
        /// matching by name.
        /// </summary>
        [Ignore]
        public ElementId ViewId { get; set; }

        #endregion

        /// <summary>
        /// GetRevitSheetBlock returns null for read-only or family documents and for a sheet
        /// without a title block; the markup is then left unprepared.
        /// </summary>
        public async Task PrepareForReview(IssueModelView issueModel)
        {
            var sb = await GetRevitSheetBlock();
            if (sb == null)
                return;

            if (issueModel.MarkupCenterPoint == null)//could be previously parsed if multiple markers to show for the same pdfissue
            {
                var bound = issueModel.Bound;

                // The markup box is expressed relative to the drawn area, with Y flipped from
                // PDF's upward axis to a top-down one. For Height 800, TitleBlockTopOffsetY 20 and
                // bound.Bottom 600, the top is 800 - 600 - 20 = 180.
                issueModel.WpfRectangle = new Rect(
                    bound.Left - TitleBlockLeftOffsetX,
                    Height - bound.Bottom - TitleBlockTopOffsetY,
                    bound.Right - bound.Left,
                    bound.Bottom - bound.Top);

                var w = bound.Width;
                var h = bound.Height;

                issueModel.PdfMarkupCenterPoint = bound.GetCenter();
                issueModel.MarkupCenterPoint = TranslatePDFPointToRevit(issueModel.PdfMarkupCenterPoint);

                var bbx = sb.UpdateBoundingBox();
                var scale = GetScale(bbx);
                // Half the markup size in sheet units, so MinZoomPt and MaxZoomPt frame the markup
                // around its centre.
                var halfLengths = new XYZ(w * scale.X / 2, h * scale.Y / 2, 0);
                issueModel.MinZoomPt = issueModel.MarkupCenterPoint.Subtract(halfLengths);
                issueModel.MaxZoomPt = issueModel.MarkupCenterPoint.Add(halfLengths);

                // Runs only once per issue, because MarkupCenterPoint is now set and the check
                // above skips this block on later calls.
                issueModel.IssueData.Update();
            }
        }

        /// <summary>
        /// Gives sheet units per PDF unit on each axis: the Revit title block box size divided by
        /// the drawn-area size from EvaluateTitleBlockOffset, which must have run first. A box 2.4
        /// wide over an area 1200 wide gives 0.002.
        /// </summary>
        private Point GetScale(BoundingBoxXYZ sheetBbx)
        {
            var px = sheetBbx.Width() / PdfTitleBlockWidth;
            var py = sheetBbx.Height() / PdfTitleBlockHeight;
            return new Point(px, py);
        }

        #region Public memebers

        /// <summary>
        /// Returns XYZ.Zero when no title block is cached. Otherwise it scales the offset from
        /// Bbx's lower-left corner and adds the sheet box's minimum corner. For Bbx left 20 and
        /// bottom 30, point (120, 130), scale 0.01 and Min (1, 2), the result is (2, 3, 0).
        /// </summary>
        public XYZ TranslatePDFPointToRevit(Point p)
        {
            SheetBlock sb = TitleBlockModel;
            if (sb == null)
            {
                return XYZ.Zero;
            }

            // Translate Pdf Point, note: Pdf bottom corner is the sheet origin (top corner).
            //we referenece it by bottom corner of titleblock's bbx top corner

            //So we need to subtract the down left to make them a fair comparison

            //Grab PDF bottom corner of the titleblock (top corner) as origin so the point is
            p = Point.Subtract(p, new Vector(Bbx.left, Bbx.bottom));
            //boundingboxes are the same when it comes to their origin, so we can directly do subtraction and mapping coordinates

            BoundingBoxXYZ sheetBbx = sb.UpdateBoundingBox();
            Point scale = GetScale(sheetBbx);
            var x = p.X * scale.X + sheetBbx.Min.X;
            var y = p.Y * scale.Y + sheetBbx.Min.Y;
            return new XYZ(x, y, 0);
        }

        public Autodesk.Revit.UI.UIView SheetViewUI { get; internal set; }
        /// <summary>
        /// With ViewId set, it resolves the element directly. Otherwise it searches the active
        /// document's sheets, first for one whose number-and-name text appears in Name, then for
        /// one whose number starts Name; on success it caches the id and copies Name into Title.
        /// Exceptions are logged and treated as not found, and IsMissingSheet is updated on every
        /// path.
        /// </summary>
        public ViewSheet GetRelatedViewSheet()
        {
            ViewSheet viewSheet = null;
            try
            {

                if (ViewId != null)
                {
                    viewSheet = RvtApi.Doc.GetElement(ViewId) as ViewSheet;
                }
                else
                {
                    string viewName = Name;

                    var uIDoc = RvtApi.UiApp.ActiveUIDocument;
                    if (uIDoc != null)
                    {
                        var sheets = uIDoc.Document.GetAllSheets();

                        viewSheet = sheets.Where(x => viewName.Contains(x.SheetNumberName(), StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                        if (viewSheet == null)
                        {
                            viewSheet = sheets.Where(x => viewName.StartsWith(x.SheetNumber(), StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                        }
                        if (viewSheet != null)
                        {
                            ViewId = viewSheet.Id;
                            Title = Name;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Undefined Exception", DebugLog.Release);
            }

            IsMissingSheet = viewSheet == null;
            return viewSheet;
        }

        /// <summary>
        /// Keeps the cached UIView only if reading its ViewId does not throw. To rebuild it, the
        /// sheet is made active when it is not the active graphical view, and pending window
        /// messages are processed before the active view's UIView is read. Returns false when
        /// ViewId is not a ViewSheet or any step throws.
        /// </summary>
        public bool InitializeSheetViewUI()
        {
            if (SheetViewUI != null)
            {
                try
                {
                    var t = SheetViewUI.ViewId.IntegerValue;
                }
                catch (Exception)
                {
                    SheetViewUI = null;
                }
            }

            if (SheetViewUI == null)
            {
                ViewSheet viewSheet = null;

                try
                {
                    viewSheet = RvtApi.Doc.GetElement(ViewId) as ViewSheet;
                    if (viewSheet == null)
                        return false;
                }
                catch (Exception)
                {
                    return false;
                }

                try
                {
                    if (viewSheet.Id.IntegerValue != RvtApi.UiDoc.ActiveGraphicalView?.Id.IntegerValue)
                    {
                        RvtApi.UiDoc.ActiveView = viewSheet;
                        System.Windows.Forms.Application.DoEvents();
                    }

                    SheetViewUI = RvtApi.UiDoc.ActiveView.GetUiView();
                }
                catch (Exception)
                {
                    SheetViewUI = null;
                }
            }

            return SheetViewUI != null;
        }

        #endregion Public memebers

        /// <summary>
        /// A family document never counts as having a sheet. Otherwise the result depends on
        /// whether GetRelatedViewSheet finds one.
        /// </summary>
        public bool Platform_CheckSheetAvailability_Revit()
        {
            IsMissingSheet = RvtApi.Doc.IsFamilyDocument || GetRelatedViewSheet() == null;
            return !IsMissingSheet;
        }

        private SheetBlock Platform_GetSheetBlock_Revit()
        {
            return TitleBlockModel;
        }

        /// <summary>
        /// Builds the title block model once, inside a Revit command run without a transaction. It
        /// measures the drawn area, wraps the sheet's current title block and subscribes to
        /// DocumentClosing so the cache is dropped with the document. If no title block is found,
        /// the model stays null and the work repeats on the next call.
        /// </summary>
        private async Task<SheetBlock> GetRevitSheetBlock()
        {
            if (RvtApi.Doc.IsReadOnly) return null;

            if (RvtApi.Doc.IsFamilyDocument) return null;

            if (TitleBlockModel == null)
            {
                await RvtApi.RvtSys.RvtCommand.Execute("Register document Closed", (t =>
                {
                    EvaluateTitleBlockOffset();

                    var fi = GetRelatedViewSheet().GetCurrentTitleBlock();
                    if (fi != null)
                    {
                        TitleBlockModel = new SheetBlock(fi);
                        TitleBlockModel.PageModel = this;
                        RvtApi.Doc.DocumentClosing += Doc_DocumentClosing;
                    }
                }), TransactionKind.WithoutTransaction);
            }
            return TitleBlockModel;
        }

        /// <summary>
        /// Unsubscribes itself and clears the cache, so the next GetRevitSheetBlock builds a new
        /// model.
        /// </summary>
        private void Doc_DocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            RvtApi.Doc.DocumentClosing -= Doc_DocumentClosing;
            TitleBlockModel = null;
        }

        /// <summary>
        /// Resolves the sheet first when ViewId is unknown. A missing sheet is never the current
        /// view.
        /// </summary>
        internal bool Platform_IsCurrentView_Revit()
        {
            if (ViewId == null) GetRelatedViewSheet();

            if (IsMissingSheet) return false;

            if (RvtApi.Doc.ActiveView.Id == ViewId) return true;
            return false;
        }

        /// <summary>
        /// Null when DocumentModel is null; otherwise whatever DocumentModel.GetImage returns for
        /// this page number.
        /// </summary>
        public string ImgPath => DocumentModel?.GetImage(Number);

        #region public members

        public string ImgNoMarks = "";

        public PdfPage()
        {
        }

        #endregion public members

        public PDFPageNET PdfNetPage => DocumentModel.GetPage(this);

        #region ValueChanged Properties

        public long FKey_PdfDocument { get; set; }

        public string Title
        {
            get { return this.GetValue<string>(); }
            set { this.SetValue<string>(value); }
        }

        [Ignore]
        [FilterAtt("Sheet belongs to current project")]
        public bool IsMissingSheet
        {
            get
            {
                return GetValue<bool>();
            }
            set { SetValue(value); }
        }

        #endregion ValueChanged Properties

        #region public variables

        public Daldevik.Core.Graphics.Models.SheetBlock TitleBlockModel;
        public int Number { get; set; }
        public double TitleBlockLeftOffsetX { get; set; }
        public double TitleBlockTopOffsetY { get; set; }

        public double PdfTitleBlockWidth { get; set; }
        public double PdfTitleBlockHeight { get; set; }

        public double Width { get; set; }
        public double Height { get; set; }

        /// <summary>
        /// -1 means not yet computed. Render(bool) computes it once and Reload resets it.
        /// </summary>
        public double PageScale = -1;
        public double XMarginOffset { get; set; }
        public double YMarginOffset { get; set; }
        /// <summary>
        /// SheetNumber and SheetName are derived from Title with the " - " separator, and both are
        /// empty when Title is empty.
        /// </summary>
        [DisplayName("Sheet Number")]
        [FilterAtt("Sheet Number")]
        public string SheetNumber => string.IsNullOrEmpty(Title) ? string.Empty : Title.GetBefore(" - ");
        [DisplayName("Sheet Name")]
        [FilterAtt("Sheet Name")]
        public string SheetName => string.IsNullOrEmpty(Title) ? string.Empty : Title.GetAfter(" - ");

        public PdfDocument DocumentModel;

        #endregion public variables

        /// <summary>
        /// Clears cached render and title block state. Width 0 makes Parse read the page again, and
        /// PageScale -1 makes the next Render recompute the scale.
        /// </summary>
        internal void Reload()
        {
            ImgNoMarks = null;
            TitleBlockModel = null;
            Width = 0;
            PageScale = -1;
            Platform_CheckSheetAvailability();
        }

        /// <summary>
        /// Deletes every Issue row whose FKey_PdfPage equals this page's Id, using a direct SQL
        /// statement.
        /// </summary>
        public override void Terminate()
        {
            Globals.DBManager.sq.Execute($"Delete from {nameof(Issue)} where {nameof(Issue.FKey_PdfPage)} = {Id}");
        }

        /// <summary>
        /// Adds any message from registering this page with its document to the base save result.
        /// </summary>
        public override Utility.ValidationResult Save()
        {
            var result = base.Save();
            result.AddMessage(DocumentModel.AddChild(this));
            return result;
        }

        /// <summary>
        /// Only Bbx is rebuilt here, from the JSON written by EvaluateTitleBlockOffset.
        /// </summary>
        public override void ConvertFromDb()
        {
            if (!string.IsNullOrEmpty(BbxJson))
            {
                Bbx = JsonConvert.DeserializeObject<tpdfrectnet>(BbxJson);
            }
        }

        /// <summary>
        /// Renders at 3x without annotations, or reuses the cached unmarked image made at the same
        /// scale, then crops the white border. Pixel values are divided by 3 to get PDF units, and
        /// Y is flipped because image rows grow downward. With Height 800, crop Y 60 and Bottom
        /// 2340, the box bottom is 800 - 780 = 20 and its top is 800 - 20 = 780. Height must
        /// already be set by Parse.
        /// </summary>
        public void EvaluateTitleBlockOffset()
        {
            Bitmap img = null;

            if (!string.IsNullOrEmpty(ImgNoMarks))
            {
                img = System.Drawing.Image.FromFile(ImgNoMarks) as Bitmap;
            }
            else
            {
                img = PdfNetPage.Render(3, false);
                ImgNoMarks = FileUtility.GetTempFile(Folders.Images, FileExtension.img);
                img.Save(ImgNoMarks);
            }

            if (img == null) return;

            var r = img.CropWhiteBorder();
            Bbx = new tpdfrectnet(r.Left / 3, Height - r.Bottom / 3, r.Right / 3, Height - r.Y / 3);
            BbxJson = JsonConvert.SerializeObject(Bbx);

            TitleBlockLeftOffsetX = Bbx.left;
            // Distance from the page's top edge to the top of the drawn area. PrepareForReview
            // uses it for the top-down rectangle.
            TitleBlockTopOffsetY = Height - Bbx.top;

            PdfTitleBlockWidth = Core.Graphics.PDFLibWrapper.Width(Bbx);
            PdfTitleBlockHeight = Core.Graphics.PDFLibWrapper.Height(Bbx);
        }

        public string BbxJson { get; set; }

        public tpdfrectnet Bbx { get; private set; }

        /// <summary>
        /// Records the left and top of the page's bounding box as margin offsets.
        /// </summary>
        public void CheckAnnotationBound(PDFPageNET pg)
        {
            var bound = pg.bBox(false);
            XMarginOffset = bound.left;
            YMarginOffset = bound.top;
        }

        /// <summary>
        /// Sets PageModel on each loaded Issue, since issue methods reach the page and document
        /// through it.
        /// </summary>
        public override IEnumerable<T> GetChildren<T>(int startIndex = 0, int count = 0)
        {
            var children = base.GetChildren<T>(startIndex, count);
            if (typeof(T) == typeof(Issue))
            {
                children.Cast<Issue>().ForEach(o => { o.PageModel = this; });
            }
            return children;
        }

        #region Render

        /// <summary>
        /// Static, so a Render(bool) call on any page returns without work while another page's
        /// call is still in progress.
        /// </summary>
        private static bool busy = false;

        public void Render(bool withAnnotations)
        {

            if (busy)
            {
                return;
            }
            busy = true;
            try
            {
                Parse();

                // A registered image whose file no longer exists is dropped, so the check below
                // renders it again.
                if (!string.IsNullOrEmpty(ImgPath) && !File.Exists(ImgPath))
                {
                    DocumentModel.Images.Remove(Number);
                }

                if (PageScale == -1)
                {
                    // Fits the page width to the working area of the widest screen, times the user
                    // zoom. A working width of 1920, page width 1200 and zoom 1.5 give 2.4.
                    var screen = Screen.AllScreens.Where(o => o.Bounds.Width == Screen.AllScreens.Max(b => b.Bounds.Width)).First();
                    PageScale = screen.WorkingArea.Width / Width * Settings.Instance.ZoomScale;
                }
                if (string.IsNullOrEmpty(ImgPath))
                {
                    Render(withAnnotations, PageScale);
                }
            }
            finally
            {
                busy = false;
            }
        }

        /// <summary>
        /// Saves the bitmap under a temp name tagged with PageScale and the page number, then
        /// registers it in DocumentModel.Images. Any exception is logged and nothing is registered.
        /// </summary>
        public void Render(bool withAnnotations, double scale)
        {
            try
            {
                var img = PdfNetPage.Render(scale, withAnnotations);
                if (img == null)
                {
                    return;
                }
                var tempImg = FileUtility.GetTempFile(Folders.Images, FileExtension.img);
                tempImg = tempImg.Replace(".img", $"_PS{PageScale}-{Number}.img");
                img.Save(tempImg);
                img.Dispose();
                DocumentModel.Images.Add(Number, tempImg);
            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Unable to extract image from pdf", DebugLog.Release);
            }
        }

        #endregion Render

        public PDFAnnotationNET GetAnnotation(string id)
        {
            return Core.Graphics.PDFLibWrapper.GetAnnotation(PdfNetPage, id);
        }

        internal Bitmap Render(IEnumerable<PDFAnnotationNET> issues, double scaleX, double scaleY)
        {
            return Core.Graphics.PDFLibWrapper.Render(PdfNetPage, issues, scaleX, scaleY);
        }

        /// <summary>
        /// Width 0 means not parsed, and Reload sets it back to 0 to force a new parse.
        /// </summary>
        private bool parsed => Width != 0;
        /// <summary>
        /// Reads the label, width, height and margin offsets from the PDF once. Render calls this,
        /// while EvaluateTitleBlockOffset relies on Height without calling it.
        /// </summary>
        internal void Parse()
        {
            if (!parsed)
            {
                Name = DocumentModel.Document.pageLabel(Number);
                Width = Core.Graphics.PDFLibWrapper.Width(PdfNetPage);
                Height = Core.Graphics.PDFLibWrapper.Height(PdfNetPage);
                CheckAnnotationBound(PdfNetPage);
            }
        }
    }
}
