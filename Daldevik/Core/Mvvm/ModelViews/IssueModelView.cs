/*
 * Turns one PDF markup issue into a bindable item for the issue list, and carries it into the
 * Revit host. Reload copies fields from the Issue model into observable properties. ShowMarkup
 * checks licences and sheet availability, renders the annotation to a temporary PNG, prepares the
 * page and hands the issue to a RevitManager for display. PlaceFamily2 places a family or draws
 * elements, then closes the issue, which sets the default completed status and stores a snapshot.
 * A RevitManager is shared in a static field, so cleaning it affects every instance. The snapshot
 * item and status row classes are small bindable wrappers used by the same views.
 */
using System;
using System.IO;
using System.Linq;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows.Media;
using Autodesk.Revit.DB;
using Microsoft.VisualStudio.PlatformUI;
using PDFLib;
using RvtApiEx;

using Daldevik.Utility;
using Daldevik.Utility.Extensions;
using Daldevik.Utility.Mvvm;
using Daldevik.Utility.Mvvm.Abstracts;
using Daldevik.Utility.Mvvm.ModelViews;

using Daldevik.Rvt.Core.Revit;
using Daldevik.Rvt.APIUtility;

using Daldevik.Core.Graphics;
using Daldevik.Core.Graphics.Models;

using Daldevik.Core.Mvvm.Attribes;
using Daldevik.Core.Mvvm.Models;
using Daldevik.Core.Mvvm.Views;
using Daldevik.Core.Mvvm.Views.Component;
using Daldevik.Core.Mvvm.ViewModels;
using Daldevik.Database.Abstracts;
using Daldevik.Mvvm.Views;


namespace Daldevik.Core.Mvvm.ModelViews
{
    public partial class IssueModelView : ModelView, IStatutable
    {
        /// <summary>
        /// Matched against the type of the second point of a PDF sub-path to choose how
        /// ConvertEntitiesFromPDF splits that sub-path into line segments or cubic Bezier segments.
        /// </summary>
        private const int LineSegmentPointType = 0;
        private const int BezierPointType = 1;

        /// <summary>
        /// Filled once by ConvertEntitiesFromPDF and then reused, with one inner list per PDF
        /// sub-path; a sub-path with an unrecognised point type adds an empty inner list.
        /// </summary>
        public List<List<BaseEntity>> Entities { get; set; }
        /// <summary>
        /// Static, so it holds the manager most recently created by any instance through RvtOps
        /// until Platform_RenderClean_Revit cleans and clears it.
        /// </summary>
        private static RevitManager _rvtOps;
        public bool Loaded = false;

        public XYZ MarkupCenterPoint { get; set; }
        /// <summary>
        /// For a group render these two points are the per-axis minimum and maximum of the member
        /// issues' zoom points, set in Plaform_PrepareForPreview.
        /// </summary>
        public XYZ MinZoomPt { get; set; }
        public XYZ MaxZoomPt { get; set; }
        public Rect Bound => IssueData.Rectangle;


        public bool DisplayMarkup
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }


        public bool BlendMarkups
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }


        public Issue IssueData => OriginalModel as Issue;

        #region XAML Label


        public System.Windows.Rect WpfRectangle
        {
            get => GetValue<Rect>();
            set => SetValue(value);
        }
        public System.Windows.Point PdfMarkupCenterPoint { get; set; }

        public bool AllowToolTip
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public bool IsHighlightMarkup
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public void Platform_BlendMarkup_Revit()
        {

        }

        public void Platform_DisplayMarkup_Revit()
        {

        }
        #endregion




        /// <summary>
        /// A new command object is built on every read; it can run only while IsBusy is false, so a
        /// placement cannot be started twice at once.
        /// </summary>
        public ICommand PlaceFamilyCommand
        {
            get
            {
                return new DelegateCommand(PlaceFamily2, () =>
                {
                    return !IsBusy;
                });
            }
        }

        /// <summary>
        /// Because this is async void, callers cannot await it; every exception is caught and
        /// logged here. Early returns still pass through the finally block, so IsBusy and the
        /// document-opening flag are always reset.
        /// </summary>
        public async void PlaceFamily2()
        {
            try
            {
                IsBusy = true;

                // Family placement and drawing need the Automation licence module; other issue
                // types skip that check.
                bool requireAutomation = IssueData.IssueType == IssueTypeEnum.PdfFamilyPlacement || IssueData.IssueType == IssueTypeEnum.Draw;

                if (!Msg.HasAutomation() && requireAutomation)
                {
                    MessageBox.Show("MelbeNix license does not include Automation module!", "License");
                    return;
                }
                if (IssueData.PageModel.IsMissingSheet)
                {
                    GetParentViewModel<IssueSummaryViewModel>().SetStatusNote("Missing Sheet");
                    return;
                }


                // The previously selected issue is deselected first so only this one is marked
                // selected while the insert runs.
                var issueControlContext = GetParentViewModel<IssueSummaryViewModel>().IssueControlContext;
                if (issueControlContext.SelectedModel != null)
                {
                    issueControlContext.SelectedModel.Selected = false;
                }

                Selected = true;
                var report = await FamilyInsert2();
                if (report.IsFailed)
                {
                    if (string.IsNullOrEmpty(report.ErrorMessage) == false)
                    {
                        // The error message is expected in the form "title||text". A message with
                        // no "||" leaves only one item, which is shown as the text under "Error".
                        var item = report.ErrorMessage.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);
                        ParentViewModel.AlertUser(item.Length > 1 ? item[0].Trim() : "Error", item[item.Length - 1].Trim());
                    }
                }
                else
                {
                    // When the detail view is open, it closes the issue so its own state stays in
                    // step; otherwise this model view closes it directly. The list is filtered
                    // again afterwards so the closed issue's new status takes effect.
                    var detail = GetParentViewModel<IssueSummaryViewModel>().CurrentView.DataContext as IssueDetailViewModel;
                    if (detail != null)
                    {
                        detail.CloseIssue();
                    }
                    else
                    {
                        await CloseIssue();
                    }

                    GetParentViewModel<IssueControlViewModel>().FilterModels();
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Error {PlaceFamily}", DebugLog.Release);
            }
            finally
            {
                IsBusy = false;
                Globals.InternalDocumentOpening = false;


            }
        }

        #region Plateform

        
        /// <summary>
        /// With a missing sheet, family placement is turned off whatever the type, and only
        /// PdfAnnotation counts as a markup. The last branch sets IsFamilyPlaceType but leaves
        /// IsMarkuptype as it was.
        /// </summary>
        private void Platform_UpdateIssueType_Revit()
        {
            if (IssueData.PageModel.IsMissingSheet)
            {
                IsMarkuptype = IssueData.IssueType == IssueTypeEnum.PdfAnnotation;
                IsFamilyPlaceType = false;
            }
            else if (IssueData.IssueType == IssueTypeEnum.PdfAnnotation)
            {
                IsMarkuptype = true;
                IsFamilyPlaceType = false;
            }
            else
            {
                IsFamilyPlaceType = true;
            }

        }
        /// <summary>
        /// TryGetValue leaves its output at the default value when the column key is absent, so the
        /// family/type and assignee are then cleared rather than kept. The markup centre is reset
        /// so it is worked out again on the next preview.
        /// </summary>
        public void Platform_Reload_Revit()
        {



            IssueData.CustomColumnData.TryGetValue(Settings.Instance.FamilyandType, out var familyandType);
            IssueData.CustomColumnData.TryGetValue(Settings.Instance.Assignee, out var assignee);

            IssueData.FamilyAndType = familyandType;
            IssueData.Assignee = assignee;
            MarkupCenterPoint = null;

        }

        public void Platform_RenderClean_Revit()
        {
            _rvtOps?.Clean();
            _rvtOps = null;
        }

        /// <summary>
        /// Nothing is shown without an open project document, and nothing is shown in a family
        /// document. The PNG is rendered again when its path is unset or the file has been deleted,
        /// and the page is prepared before the manager displays the markups.
        /// </summary>
        private async Task Plateform_ShowMarkup_Revit()
        {
            if (RvtApi.Doc == null)
            {
                return;
            }
            if (RvtApi.Doc.IsFamilyDocument)
            {
                return;
            }
            if (string.IsNullOrEmpty(ImgPath) || File.Exists(ImgPath) == false)
            {
                Platform_Render();
            }
            await Plaform_PrepareForPreview();

            RvtOps.IssueModel = this;
            RvtOps.ShowMarkups(true);

        }

        /// <summary>
        /// Builds Revit curves from the PDF geometry, one curve list per sub-path, with every point
        /// mapped through the page's PDF-to-Revit translation. Plain FreeText annotations and
        /// FreeText callouts yield an empty list, because they have no path geometry to draw.
        /// </summary>
        public IEnumerable<IEnumerable<Curve>> GetPlatformEntities()
        {
           
            List<List<Curve>> curves = new List<List<Curve>>();

            if (IssueData.SubType == PDFSubType.FreeText && PDFLibWrapper.GetIT(IssueData.AnnotationNET) == IT.FreeTextCallout)
                return curves;

            if (IssueData.SubType == PDFSubType.FreeText && PDFLibWrapper.GetSubtype(IssueData.AnnotationNET) == PDFSubType.FreeText)
                return curves;
            
            ConvertEntitiesFromPDF();
            if (Entities == null)
            {
                return null;
            }

            foreach (var entities in Entities)
            {
                List<Curve> curve = new List<Curve>();
                foreach (var entity in entities)
                {
                    Curve cur = null;
                    if (entity is LineEntity)
                    {
                        cur = Line.CreateBound(IssueData.PageModel.TranslatePDFPointToRevit(entity.StartPoint),
                                                IssueData.PageModel.TranslatePDFPointToRevit(entity.EndPoint));
                    }
                    else // Bezier
                    {
                        var bezierEntity = entity as BizierEntity;
                        // Four control points with equal weights of 1 give a non-rational spline.
                        cur = NurbSpline.CreateCurve(new List<XYZ>()
                        {
                                IssueData.PageModel.TranslatePDFPointToRevit(bezierEntity.TranslationPoint),
                                IssueData.PageModel.TranslatePDFPointToRevit(bezierEntity.StartPoint),
                                IssueData.PageModel.TranslatePDFPointToRevit(bezierEntity.MiddlePoint),
                                IssueData.PageModel.TranslatePDFPointToRevit(bezierEntity.EndPoint)
                        }, new List<double>() { 1, 1, 1, 1 });
                    }

                    curve.Add(cur);
                }

                curves.Add(curve);
            }

            return curves;
        }

        /// <summary>
        /// For a group render, Issues must hold at least one issue, because First, Min and Max
        /// throw on an empty sequence. Each member is prepared against the page, and then its
        /// rectangle and zoom points are merged into this item.
        /// </summary>
        public async Task Plaform_PrepareForPreview()
        {
            if (IsGroupRender)
            {
                WpfRectangle = Issues.First().WpfRectangle;
                foreach (var issue in Issues)
                {
                    await IssueData.PageModel.PrepareForReview(issue);
                }

                Issues.Select(o => o.WpfRectangle).ForEach(o =>
                {
                    // Merging starts from the first member's rectangle and folds in every member,
                    // including the first again, so the result covers all of them.
                    WpfRectangle = MathEx.MergRectangle(o, WpfRectangle);
                });

                // The corners are built per axis, so they need not come from the same issue.
                // Example: zoom points (1,5) to (4,9) and (2,3) to (6,7) give a minimum of (1,3)
                // and a maximum of (6,9).
                var minX = Issues.Min(o => o.MinZoomPt.X);
                var minY = Issues.Min(o => o.MinZoomPt.Y);

                MinZoomPt = new XYZ(minX, minY, 0);

                var maxX = Issues.Max(o => o.MaxZoomPt.X);
                var maxY = Issues.Max(o => o.MaxZoomPt.Y);
                MaxZoomPt = new XYZ(maxX, maxY, 0);
            }
            else
            {
                await IssueData.PageModel.PrepareForReview(this);
            }
        }


        /// <summary>
        /// A single issue renders only its own annotation, while a group renders all member
        /// annotations together on the page. The bitmap is saved to a temporary PNG and disposed.
        /// </summary>
        public void Platform_Render_Revit()
        {
            System.Drawing.Bitmap image = null;
            var page = IssueData.PageModel.PdfNetPage;
            PDFAnnotationNET annot = IssueData.AnnotationNET;
            if (IsGroupRender == false)
            {
                image = PDFLibWrapper.Render(annot, 2, 2);
            }
            else
            {
                image = IssueData.PageModel.Render(Issues.Select(o => o.IssueData.AnnotationNET), 2, 2);
            }

            if (image != null)
            {
                ImgPath = FileUtility.GetTempFile(Folders.Images, FileExtension.png);
                image.Save(ImgPath);
                image.Dispose();
            }
            else
            {
                // When nothing can be rendered, the issue is flagged as unknown and persisted, and
                // ImgPath stays unset.
                IssueData.IsUnknownIssue = true;
                IssueData.Update();
                return;
            }
        }

        #endregion

        #region ImplementAbstract Mothed
        /// <summary>
        /// If the annotation cannot be prepared, the report fails with "Annotation is empty". For
        /// issue types other than family placement and drawing, the report is returned as
        /// constructed.
        /// </summary>
        internal async Task<ServiceReport> FamilyInsert2()
        {
            var report = new ServiceReport();
            if (IssueData.PrepareForRender())
            {
                await IssueData.PageModel.PrepareForReview(this);
                if (IssueData.IssueType == IssueTypeEnum.PdfFamilyPlacement)
                {
                    report = await RvtOps.PlaceFamily2();
                }
                if (IssueData.IssueType == IssueTypeEnum.Draw)
                {
                    report = await RvtOps.DrawElement2();
                }
            }
            else
            {
                report.Failed("Annotation is empty");
            }
            return report;
        }
        #endregion

        /// <summary>
        /// The Revit display is cleaned before the temporary image file is deleted and both image
        /// fields are cleared, so nothing still points at the removed file.
        /// </summary>
        private void Clean_Revit()
        {
            Platform_RenderClean();
            FileUtility.Delete(ImgPath);
            ImgBin = null;
            ImgPath = null;
        }
        /// <summary>
        /// Each read constructs a new RevitManager for this issue and stores it in the static
        /// _rvtOps field.
        /// </summary>
        private RevitManager RvtOps => _rvtOps = new RevitManager(this);
        internal async Task<System.Drawing.Bitmap> Platform_CaptureImage_Revit()
        {
            return await RvtOps.CaptureImage();
        }






        #region new MelbeNixProperties

        /// <summary>
        /// Bound defaults are set before any model is attached; Init and Reload later overwrite the
        /// display flags and types from the Issue.
        /// </summary>
        public IssueModelView()
        {
            DisplayMarkup = true;
            BlendMarkups = false;
            IsMarkuptype = false;
            IsFamilyPlaceType = false;
            CopyValueCommand = new DelegateCommand<object>(CopyValue);
            SelectIssueCommand = new DelegateCommand(SelectIssue);
        }
        /// <summary>
        /// The member issues drawn together when IsGroupRender is true.
        /// </summary>
        public List<IssueModelView> Issues { get; set; } = new List<IssueModelView>();
        #region Binable Peroperty


        [FilterAtt("Issue Date")]
        [DisplayName("Issue Date")]
        public DateTime DisplayDate
        { get => GetValue<DateTime>(); set => SetValue(value); }

        [DisplayName("Issue Description")]
        [FilterAtt("Description")]
        public string DisplaySubject
        { get => GetValue<string>(); set => SetValue(value); }

        #endregion




        #region Added by MelbeNix



        #region Binable Peroperty

        [FilterAtt("Markup Type")]
        public IssueTypeEnum IssueType
        { get => GetValue<IssueTypeEnum>(); set => SetValue(value); }


        [FilterAtt("Status")]
        public StatusModel Status
        { get => GetValue<StatusModel>(); set => SetValue(value); }

        [DisplayName("Issue Number")]
        public int IssueNumber
        { get => GetValue<int>(); set => SetValue(value); }


        [FilterAtt("Assignee")]
        public string Assignee
        { get => GetValue<string>(); set => SetValue(value); }

        #endregion



        #endregion





        #region Binable Commands
        public ICommand CopyValueCommand
        {
            // The explicit key "CopyValue" stores the command under that name rather than under
            // the property name.
            get => GetValue<ICommand>("CopyValue");
            set => SetValue(value, "CopyValue");
        }
        #endregion

        #region ICommand Actions
        /// <summary>
        /// A null value copies an empty string. The status note expects the main page's current
        /// view to be the issue summary; any other view, or a clipboard failure, raises an
        /// exception that is logged.
        /// </summary>
        public void CopyValue(object value)
        {
            try
            {
                Clipboard.SetText(value?.ToString() ?? "");
                (MainPage.Instance.ViewModel.CurrentView.DataContext as IssueSummaryViewModel).SetStatusNote($"Copied {value}");
            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Error {CopyValue}", DebugLog.Release);
            }
        }

        #endregion

        public bool IsStatusButtonOpened
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public void UpdateIssueType()
        {

            Platform_UpdateIssueType();
        }



        /// <summary>
        /// The bound Status is pushed into the Issue model before the base save, so the saved
        /// record carries the status chosen in the UI.
        /// </summary>
        public override ValidationResult Save()
        {
            IssueData.SetStatus(Status);
            return base.Save();
        }





        public bool IsFamilyPlaceType
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool ShowStatusButton
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool IsMarkuptype
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public override void Init(AbsCore model)
        {
            OriginalModel = model;
            Reload();
        }
        /// <summary>
        /// Copies the parsed Issue into the bound properties. The subject shown is the annotation
        /// contents when present, falling back to the subject.
        /// </summary>
        public override System.Threading.Tasks.Task Reload()
        {
            IssueData.ParseIssue();
            DisplayMarkup = true;
            BlendMarkups = false;
            IssueNumber = IssueData.IssueNumber;
            DisplayDate = IssueData.Date;
            IssueType = IssueData.IssueType;
            Status = IssueData.CustomStatus;
            Assignee = IssueData.Assignee;
            Platform_Reload();
            IsFamilyPlaceType = IssueData.IssueType == IssueTypeEnum.PdfFamilyPlacement || IssueData.IssueType == IssueTypeEnum.Draw;
            if (string.IsNullOrEmpty(IssueData.Contents) == false)
            {
                DisplaySubject = IssueData.Contents;
            }
            else
            {
                DisplaySubject = IssueData.Subject;
            }


            // HasFlag is true when every bit of the issue's subtype lies within the combined
            // text-markup mask. Multiply blending also counts, because such markups are blended
            // like highlights.
            IsHighlightMarkup = (PDFSubType.Highlight | PDFSubType.StrikeOut | PDFSubType.Underline | PDFSubType.Squiggly).HasFlag(IssueData.SubType) || IssueData.BlendingMode == BlendingMode.Multiply;

            return base.Reload();
        }

        public void UpdatePhotoCount()
        {
            // With no database manager the count falls back to 0 instead of failing.
            PhotoCount = IssueData.DBManager?.Count<SnapShot>(IssueData) ?? 0;
        }


        public bool IsArchived
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public int PhotoCount
        { get => GetValue<int>(); set => SetValue(value); }
        public string ImgPath
        { get => GetValue<string>(); set => SetValue(value); }
        public double ZoomRendered { get; internal set; }
        public bool IsGroupRender
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// A group render skips the per-issue licence and sheet checks. The image is rendered only
        /// when no path is set yet; the Revit step renders again if the file is missing.
        /// </summary>
        public async Task ShowMarkup()
        {
            try
            {
                if (IsGroupRender == false && ValidateMarkupForRender() == false)
                {
                    return;
                }


                if (string.IsNullOrEmpty(ImgPath))
                {
                    Platform_Render();
                }
                await Plateform_ShowMarkup();
            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Error {ShowMarkup}", DebugLog.Release);
            }
        }
        /// <summary>
        /// Licence checks run only after the annotation has been prepared. The else-if shows at
        /// most one licence message, with Automation checked first. A licence failure also cleans
        /// the current Revit display before returning false.
        /// </summary>
        public bool ValidateMarkupForRender()
        {
            if (IssueData.PrepareForRender())
            {
                bool requireAutomation = IssueData.IssueType == IssueTypeEnum.PdfFamilyPlacement || IssueData.IssueType == IssueTypeEnum.Draw;
                bool requireExchange = IssueData.IssueType == IssueTypeEnum.PdfAnnotation || IssueData.IssueType == IssueTypeEnum.UnKnow;
                bool succeeded = true;
                if (!Msg.HasAutomation() && requireAutomation)
                {
                    System.Windows.MessageBox.Show("MelbeNix license does not include Automation module!", "License");
                    succeeded = false;
                }
                else if (!Msg.HasExchange() && requireExchange)
                {
                    System.Windows.MessageBox.Show("MelbeNix license does not include Exchange module!", "License");
                    succeeded = false;
                }
                if (!succeeded)
                {
                    Platform_RenderClean();
                    return false;
                }
                if (!IssueData.PageModel.Platform_CheckSheetAvailability())
                {
                    return false;
                }
                return true;
            }
            else
            {

                return false;
            }

        }
        /// <summary>
        /// Returns at once when Entities is already filled, so the PDF is parsed only once per
        /// instance. The loop index starts at -1 so the root annotation is read first, before each
        /// child of its group.
        /// </summary>
        private void ConvertEntitiesFromPDF()
        {
            if (Entities != null)
            {
                return;
            }

            Entities = new List<List<BaseEntity>>();
            PDFAnnotationNET annot = IssueData.AnnotationNET;
            PDFAnnotationGroupNET group = new PDFAnnotationGroupNET(annot);
            for (int i = -1; i < group.childrenCount(); ++i)
            {
                if (i >= 0)
                {
                    annot = group.getChild(i);
                }
                if (!PDFLibWrapper.IsValid(annot))
                {
                    continue;
                }
                int ecount = annot.entityCount();
                for (int j = 0; j < ecount; ++j)
                {
                    tpdfpathnet[] path = annot.getEntity(j).geometry().path;
                    int pcount = path.Length;
                    for (int k = 0; k < pcount; ++k)
                    {
                        List<BaseEntity> entities = new List<BaseEntity>();
                        tpdfpathnet subPath = path[k];
                        // The second point's type decides the kind for the whole sub-path, because
                        // the first point only marks where the path starts.
                        switch (subPath.pts[1].type)
                        {
                            case LineSegmentPointType:
                                // Each pair of neighbouring points becomes one line, so 4 points
                                // give 3 lines.
                                for (int l = 1; l < subPath.pts.Length; ++l)
                                {
                                    tpdfpointnet start = subPath.pts[l - 1];
                                    tpdfpointnet end = subPath.pts[l];
                                    LineEntity entity = new LineEntity(start, end);
                                    entities.Add(entity);
                                }
                                break;
                            case BezierPointType:
                                // Segments share their end points and step by 3. Example: 7 points
                                // give segments 0-3 and 3-6; with 6 points, points 4 and 5 are
                                // left unused.
                                for (int l = 3; l < subPath.pts.Length; l += 3)
                                {
                                    tpdfpointnet start = subPath.pts[l - 3];
                                    tpdfpointnet control1 = subPath.pts[l - 2];
                                    tpdfpointnet control2 = subPath.pts[l - 1];
                                    tpdfpointnet end = subPath.pts[l];
                                    BizierEntity entity = new BizierEntity(start, control1, control2, end);
                                    entities.Add(entity);
                                }
                                break;
                            default:
                                break;
                        }
                        Entities.Add(entities);
                    }
                }
            }
        }


        #endregion





        #region SelectIssueCommand SelectThisIssue
        public ICommand SelectIssueCommand
        {
            get => GetValue<ICommand>("SelectIssue");
            set => SetValue(value, "SelectIssue");
        }
        /// <summary>
        /// Only a second click on the issue that is already selected toggles its markup display;
        /// any other click leaves it unchanged.
        /// </summary>
        public void SelectIssue()
        {
            try
            {
                if (ParentViewModel is IssueControlViewModel issueControl && issueControl.SelectedModel == this)
                {
                    issueControl.SelectedModel.DisplayMarkup = !issueControl.SelectedModel.DisplayMarkup;
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Error SelectIssue", DebugLog.Release);
            }
        }
        #endregion




        /// <summary>
        /// Pads the issue bounds by half the smaller side on each edge, scales them by the page
        /// scale, and flips the vertical axis before zooming. Example: bounds (200,300,100,40) give
        /// a margin of 40 and a zoom rectangle of (180,280,140,80); with scale 2 and page height
        /// 800, that becomes y = 1600 - 560 - 160 = 880, height 160.
        /// </summary>
        internal void ZoomToIssue(ImageZoomer imgZoomerControl)
        {
            if (imgZoomerControl == null)
                return;
            if (IssueData.PrepareForRender())
            {
                var issueBound = Bound;
                double margin = Math.Min(issueBound.Width, issueBound.Height);
                PdfPage PDFPage = IssueData.PageModel;
                Rect zoomRect = new Rect(issueBound.X - margin / 2, issueBound.Y - margin / 2, issueBound.Width + margin, issueBound.Height + margin);
                // If the padded rectangle is as wide or as tall as the page, the unpadded bounds
                // are used instead.
                if (zoomRect.Width >= PDFPage.Width || zoomRect.Height >= PDFPage.Height)
                {
                    zoomRect = issueBound;
                }
                Rect positionRectangle = Rect.Transform(zoomRect, new Matrix(PDFPage.PageScale, 0, 0, PDFPage.PageScale, 0, 0));
                positionRectangle.Y = (PDFPage.Height * PDFPage.PageScale) - positionRectangle.Y - positionRectangle.Height;
                imgZoomerControl.ZoomToRectangle(positionRectangle);
            }
        }


        /// <summary>
        /// Also removes this instance's weak handler from the parent's CleanEvent, so a cleaned
        /// item is not called again.
        /// </summary>
        public override void Clean(object sender, EventArgs e)
        {
            base.Clean(sender, e);
            WeakEventManager<IssueControlViewModel, EventArgs>.RemoveHandler(ParentViewModel as IssueControlViewModel, "CleanEvent", Clean);
        }


        public string DefaultCompleteComment
        {
            get
            {
                // Uses a month/day/year date and a 12-hour clock with an AM/PM marker;
                // DateTime.Now is read once for each part.
                return $"{Status} set by {MainPage.Instance.ViewModel.CurrentUser} on {DateTime.Now:MM/dd/yyyy} at {DateTime.Now:hh:mm:ss tt}";
            }
        }
        /// <summary>
        /// The snapshot is saved and attached to the issue even when no image was captured; it then
        /// has no comment and no image bytes. On an exception the user is alerted and null is
        /// returned.
        /// </summary>
        public async Task<SnapShot> CaptureView(string comment)
        {
            try
            {
                System.Drawing.Bitmap image = await Platform_CaptureImage();
                SnapShot snapshot = new SnapShot();
                if (image != null)
                {
                    MemoryStream memoryStream = new MemoryStream();
                    image.Save(memoryStream, ImageFormat.Png);
                    // The PNG bytes are read with ToArray, which takes the whole buffer regardless
                    // of Position.
                    memoryStream.Position = 0;
                    image.Dispose();
                    image = null;
                    snapshot.Comment = comment;
                    snapshot.ImgBin = memoryStream.ToArray();
                    memoryStream.Dispose();
                }
                snapshot.Save();
                IssueData.AddChild(snapshot);
                UpdatePhotoCount();
                return snapshot;
            }
            catch (Exception ex)
            {
                ParentViewModel.AlertUser("Error Capturing Image", ex.Message);
                Log.LogException(ex);
                return null;
            }
        }
        public StatusesViewModel StatusesContext
        {
            get => GetValue<StatusesViewModel>("SetState");
            set => SetValue(value, "SetState");
        }

        #region SetState
        /// <summary>
        /// A clone is stored so later edits to this issue's status do not change the shared status
        /// instance passed in. Save then writes it through to the Issue model.
        /// </summary>
        public void SetState(StatusModel selectedStatus)
        {

            Status = selectedStatus.Clone();
            Save();
            
        }
        #endregion
        /// <summary>
        /// The status is set and saved before the capture, so the snapshot comment names the
        /// completed status.
        /// </summary>
        internal async Task CloseIssue()
        {
            SetState(StatusesViewModel.Instance.DefaultCompleted);
            await CaptureView(DefaultCompleteComment);
        }
    }

    #region SnapShot
    /// <summary>
    /// Wraps one SnapShot record so it can be opened in a dialog and have its comment saved as it
    /// is edited.
    /// </summary>
    public class SnapShotItemModelView : ModelView
    {
        public SnapShotItemModelView()
        {

        }

        nint Platform_GetWindowHandle()
        {
            return Globals.MainWindowHandle;
        }

        #region ShowImage command


        /// <summary>
        /// Nothing opens when the record has no database manager or no stored image bytes.
        /// Otherwise the snapshot view is bound to a new view model initialised with this record
        /// and shown as an 800 by 600 dialog.
        /// </summary>
        public void ShowImage()
        {
            try
            {
                if (OriginalModel.DBManager == null)
                {
                    return;
                }
                if ((OriginalModel as SnapShot).ImgBin == null)
                {
                    return;
                }

                SnapShotView snapShotView = new SnapShotView();
                if (snapShotView.DataContext == null)
                {
                    snapShotView.DataContext = new SnapShotViewModel();
                }
                (snapShotView.DataContext as SnapShotViewModel).Init(OriginalModel);

                Window wpfWindow = new Window();
                wpfWindow.Content = snapShotView;
                // The dialog is owned by the host main window, so it stays in front of it and is
                // modal to it.
                WpfUtil.SetWPFOwnerWindowFor(Platform_GetWindowHandle(), wpfWindow);
                wpfWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                wpfWindow.Width = 800;
                wpfWindow.Height = 600;
                wpfWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Error {ShowImage}", DebugLog.Release);
            }
        }


        #endregion


        #region TextChanged
        #region MyTextBox change and save action
        public ICommand CommentChangedCommand
        {
            get
            {
                return new DelegateCommand(TextChanged, () =>
                {
                    return true;
                });
            }
        }

        /// <summary>
        /// Each comment change saves the record at once; save exceptions are swallowed so typing is
        /// never interrupted.
        /// </summary>
        public void TextChanged()
        {
            try
            {
                OriginalModel.Save();
            }
            catch (Exception)
            {
            }
        }
        #endregion
        #endregion

    }
    #endregion

    /// <summary>
    /// A bindable row for one status, used for selection and filtering.
    /// </summary>
    public class StatusModelView : BindingBase
	{
		public bool Selected
		{
			get => GetValue<bool>();
			set => SetValue(value);
		}


		public string Name
		{
			get => GetValue<string>();
			set => SetValue(value);
		}
		/// <summary>
		/// Nullable so a filter checkbox can show a third, mixed state as well as checked and
		/// unchecked.
		/// </summary>
		public bool? FilterChecked
		{
			get => GetValue<bool?>();
			set => SetValue(value);
		}

		public ObservableRangeCollection<StatusModel> Statuses { get; set; } = new ObservableRangeCollection<StatusModel>();


		public StatusModelView()
		{

		}
	}
}
