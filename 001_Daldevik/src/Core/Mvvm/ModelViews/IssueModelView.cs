using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Daldevik.Mvvm.Views;
using Daldevik.Acad.Core.ACAD;
using Daldevik.Acad.Core.Extension;
using Daldevik.Collaboration;
using Daldevik.Core.Automation;
using Daldevik.Core.Database.Models;
using Daldevik.Core.Graphics;
using Daldevik.Core.Graphics.Models;
using Daldevik.Core.Mvvm.ViewModels;
using Daldevik.Core.Mvvm.Views;
using Daldevik.Database.Abstracts;
using Daldevik.Layouts;
using Daldevik.Mvvm.Models.Identities;
using Daldevik.Utility;
using Daldevik.Utility.Mvvm.ModelViews;
using Daldevik.Utility.Services;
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
using Daldevik.Core.Automation.Component;
using Daldevik.Style;
using Daldevik.Core.Mvvm.Models;
using Window = System.Windows.Window;
using Daldevik.Acad.Core.UIController;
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
    public class IssueModelView : ModelView, IStatutable
    {
        public List<List<BaseEntity>> Entities { get; set; } = null;

        public bool DisplayMarkup
        {
            get => this.GetValue<bool>("DisplayMarkup");
            set => this.SetValue(value, "DisplayMarkup", null);
        }

        public bool BlendMarkups
        {
            get => this.GetValue<bool>("BlendMarkups");
            set => this.SetValue(value, "BlendMarkups", null);
        }

        public IssueModelView()
        {
            DisplayMarkup = true;
            BlendMarkups = false;
            IsMarkuptype = false;
            IsFamilyPlaceType = false;
            CopyValueCommand = new DelegateCommand<object>(CopyValue);
            SelectIssueCommand = new DelegateCommand(SelectIssue);
        }

        private void Platform_UpdateIssueType()
        {
            IsFamilyPlaceType = false;
            IsMarkuptype = true;
        }

        public Rect Bound => IssueData.Rectangle;

        public Issue IssueData => OriginalModel as Issue;

        public System.Windows.Point PdfMarkupCenterPoint { get; set; }

        public bool AllowToolTip
        {
            get => this.GetValue<bool>("AllowToolTip");
            set => this.SetValue(value, "AllowToolTip", null);
        }

        public bool IsHighlightMarkup
        {
            get => this.GetValue<bool>("IsHighlightMarkup");
            set => this.SetValue(value, "IsHighlightMarkup", null);
        }

        [FilterAtt("Issue Date")]
        [DisplayName("Issue Date")]
        public DateTime DisplayDate
        {
            get => this.GetValue<DateTime>("DisplayDate");
            set => this.SetValue(value, "DisplayDate", null);
        }

        [DisplayName("Issue Description")]
        [FilterAtt("Description")]
        public string DisplaySubject
        {
            get => this.GetValue<string>("DisplaySubject");
            set => this.SetValue(value, "DisplaySubject", null);
        }

        [FilterAtt("Markup Type")]
        public IssueTypeEnum IssueType
        {
            get => this.GetValue<IssueTypeEnum>("IssueType");
            set => this.SetValue(value, "IssueType", null);
        }

        [FilterAtt("Status")]
        public StatusModel Status
        {
            get => this.GetValue<StatusModel>("Status");
            set => this.SetValue(value, "Status", null);
        }

        [DisplayName("Issue Number")]
        public int IssueNumber
        {
            get => this.GetValue<int>("IssueNumber");
            set => this.SetValue(value, "IssueNumber", null);
        }

        [FilterAtt("Assignee")]
        public string Assignee
        {
            get => this.GetValue<string>("Assignee");
            set => this.SetValue(value, "Assignee", null);
        }

        public static ACADManager _acadOps;

        public void Platform_DisplayMarkup()
        {
            _acadOps = _acadOps ?? AcadOps;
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

        public void Platform_BlendMarkup()
        {
            _acadOps.DisplayMarkup();
        }

        public List<IssueModelView> Issues { get; set; } = new List<IssueModelView>();

        public bool Loaded;

        private void PlatformID_Initialize()
        {
        }

        private void Platform_Reload()
        {
        }

        public override void Clean()
        {
            _acadOps?.Clean();
            _acadOps = null;
        }

        public ICommand CopyValueCommand
        {
            get => this.GetValue<ICommand>("CopyValue");
            set => this.SetValue(value, "CopyValue", null);
        }

        public void CopyValue(object value)
        {
            try
            {
                Clipboard.SetText($"{value}");
                (MainPage.Instance.ViewModel.CurrentView.DataContext as IssueSummaryViewModel).SetStatusNote($"Copied {value}");
            }
            catch (Exception e)
            {
                Log.LogException(e, Severity.Critical, "Error {CopyValue}", DebugLog.Release);
            }
        }

        public bool IsStatusButtonOpened
        {
            get => this.GetValue<bool>("IsStatusButtonOpened");
            set => this.SetValue(value, "IsStatusButtonOpened", null);
        }

        public ICommand SelectIssueCommand
        {
            get => this.GetValue<ICommand>("SelectIssue");
            set => this.SetValue(value, "SelectIssue", null);
        }

        public void SelectIssue()
        {
            try
            {
                if (ParentViewModel is IssueControlViewModel parentView)
                {
                    if (parentView.SelectedModel == this)
                    {
                        parentView.SelectedModel.DisplayMarkup = !parentView.SelectedModel.DisplayMarkup;
                    }
                }
            }
            catch (Exception e)
            {
                Log.LogException(e, Severity.Critical, "Error SelectIssue", DebugLog.Release);
            }
        }

        public void UpdateIssueType()
        {
            Platform_UpdateIssueType();
        }

        public override ValidationResult Save()
        {
            IssueData.SetStatus(Status);
            return base.Save();
        }

        public void Platform_RenderClean()
        {
            _acadOps?.Erase();
        }

        public bool IsFamilyPlaceType
        {
            get => this.GetValue<bool>("IsFamilyPlaceType");
            set => this.SetValue(value, "IsFamilyPlaceType", null);
        }

        public bool ShowStatusButton
        {
            get => this.GetValue<bool>("ShowStatusButton");
            set => this.SetValue(value, "ShowStatusButton", null);
        }

        public bool IsMarkuptype
        {
            get => this.GetValue<bool>("IsMarkuptype");
            set => this.SetValue(value, "IsMarkuptype", null);
        }

        public bool Platform_PrepareForPreview()
        {
            if (IssueData.PageModel.Platform_CheckSheetAvailability())
            {
                if (IssueData.PageModel.IsMissingSheet)
                {
                    return false;
                }
                if (string.IsNullOrEmpty(ImgPath) || !File.Exists(ImgPath))
                {
                    Platform_Render();
                }
                return true;
            }
            return false;
        }

        public void Platform_Render()
        {
            Bitmap bitmap = null;
            if (!IsGroupRender)
            {
                bitmap = PDFLibWrapper.Render(IssueData.AnnotationNET, 10, 10);
            }
            else
            {
                bitmap = IssueData.PageModel.Render(Issues.Select(o => o.IssueData.AnnotationNET), 2, 2);
            }
            if (bitmap == null)
            {
                IssueData.IsUnknownIssue = true;
                IssueData.Update();
            }
            ImgPath = FileUtility.GetTempFile(Folders.Images, FileExtension.png);
            bitmap.Save(ImgPath);
            bitmap.Dispose();
        }


        public override void Init(AbsCore model)
        {
            OriginalModel = model;
            Reload();
        }

        public override Task Reload()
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
            if (!string.IsNullOrEmpty(IssueData.Contents))
            {
                DisplaySubject = IssueData.Contents;
            }
            else
            {
                DisplaySubject = IssueData.Subject;
            }
            IsHighlightMarkup = PDFSubType.Highlight.HasFlag(IssueData.SubType) || IssueData.BlendingMode == BlendingMode.Multiply;
            return base.Reload();
        }

        public void UpdatePhotoCount()
        {
            PhotoCount = IssueData.DBManager?.Count<SnapShot>(IssueData) ?? 0;
        }

        public bool IsArchived
        {
            get => this.GetValue<bool>("IsArchived");
            set => this.SetValue(value, "IsArchived", null);
        }

        public int PhotoCount
        {
            get => this.GetValue<int>("PhotoCount");
            set => this.SetValue(value, "PhotoCount", null);
        }

        public string ImgPath
        {
            get => this.GetValue<string>("ImgPath");
            set => this.SetValue(value, "ImgPath", null);
        }

        public double ZoomRendered { get; internal set; }

        public async Task ShowMarkup()
        {
            try
            {
                var parentView = this.GetParentViewModel<IssueSummaryViewModel>();
                if (!IsGroupRender)
                {
                    if (!ValidateMarkupForRender())
                    {
                        return;
                    }
                }

                if (string.IsNullOrEmpty(ImgPath))
                {
                    Platform_Render();
                }

                await Plateform_ShowMarkup();
            }
            catch (Exception e)
            {
                Log.LogException(e, Severity.Critical, "Error {ShowMarkup}", DebugLog.Release);
            }
        }


        public bool ValidateMarkupForRender()
        {
            if (IssueData.PrepareForRender())
            {
                var licenseRequiredAutomation = IssueData.IssueType == IssueTypeEnum.PdfFamilyPlacement || IssueData.IssueType == IssueTypeEnum.Draw;
                var licenseRequiredExchange = IssueData.IssueType == IssueTypeEnum.PdfAnnotation || IssueData.IssueType == IssueTypeEnum.UnKnow;
                var flag = true;

                if (!Msg.HasAutomation() && licenseRequiredAutomation)
                {
                    System.Windows.MessageBox.Show("MelbeNix license does not include Automation module!", "License");
                    flag = false;
                }
                else if (!Msg.HasExchange() && licenseRequiredExchange)
                {
                    System.Windows.MessageBox.Show("MelbeNix license does not include Exchange module!", "License");
                    flag = false;
                }

                if (!flag)
                {
                    Platform_RenderClean();
                    return false;
                }
                else
                {
                    if (!IssueData.PageModel.Platform_CheckSheetAvailability())
                    {
                        return false;
                    }
                    return true;
                }
            }
            return false;
        }

        private void ConvertEntitiesFromPDF()
        {
            if (Entities != null)
            {
                return;
            }
            Entities = new List<List<BaseEntity>>();
            var rootAnnotation = IssueData.AnnotationNET;
            var tempGroup = new PDFAnnotationGroupNET(rootAnnotation);
            for (int i = -1; i < tempGroup.childrenCount(); i++)
            {
                if (i >= 0)
                {
                    rootAnnotation = tempGroup.getChild(i);
                }
                if (PDFLibWrapper.IsValid(rootAnnotation))
                {
                    for (int j = rootAnnotation.entityCount(), k = 0; k < j; k++)
                    {
                        var paths = rootAnnotation.getEntity(k).geometry().path;
                        for (int m = paths.Length, n = 0; n < m; n++)
                        {
                            List<BaseEntity> baseEntities = new List<BaseEntity>();
                            var path = paths[n];
                            switch (path.pts[1].type)
                            {
                                case 0:
                                    {
                                        for (int o = 1; o < path.pts.Length; o++)
                                        {
                                            var pt1 = path.pts[o - 1];
                                            var pt2 = path.pts[o];
                                            var lineEntity = new LineEntity(pt1, pt2);
                                            baseEntities.Add(lineEntity);
                                        }
                                    }
                                    break;
                                case 1:
                                    {
                                        for (int o = 3; o < path.pts.Length; o += 3)
                                        {
                                            var pt1 = path.pts[o - 3];
                                            var pt2 = path.pts[o - 2];
                                            var pt3 = path.pts[o - 1];
                                            var pt4 = path.pts[o];

                                            var lineEntity = new BizierEntity(pt1, pt2, pt3, pt4);
                                            baseEntities.Add(lineEntity);
                                        }
                                    }
                                    break;
                            }
                            Entities.Add(baseEntities);
                        }
                    }
                }
            }
        }

        internal void ZoomToIssue(ImageZoomer imgZoomerControl)
        {
            if (imgZoomerControl == null)
            {
                return;
            }

            if (IssueData.PrepareForRender())
            {
                var offset = Math.Min(Bound.Width, Bound.Height);
                var pageModel = IssueData.PageModel;
                var newRect = new Rect(Bound.X - offset / 2, Bound.Y - offset / 2, Bound.Width + offset, Bound.Height + offset);
                if (newRect.Width >= pageModel.Width || newRect.Height >= pageModel.Height)
                {
                    newRect = Bound;
                }
                var newBound = Rect.Transform(newRect,
                    new System.Windows.Media.Matrix(pageModel.PageScale, 0, 0, pageModel.PageScale, 0, 0));
                newBound.Y = pageModel.Height * pageModel.PageScale - newBound.Y - newBound.Height;
                imgZoomerControl.ZoomToRectangle(newBound);
            }
        }
        public async Task<Bitmap> Platform_CaptureImage()
        {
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

        public override void Clean(object sender, EventArgs e)
        {
            base.Clean(sender, e);
            WeakEventManager<IssueControlViewModel, EventArgs>.RemoveHandler(ParentViewModel as IssueControlViewModel, "CleanEvent" , Clean);
        }

        public ACADManager AcadOps
        {
            get
            {
                Platform_RenderClean();
                return _acadOps = new ACADManager(this);
            }
        }

        private async Task Plateform_ShowMarkup()
        {
            try
            {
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


        public string DefaultCompleteComment
        {
            get => $"{Status} set by {MainPage.Instance.ViewModel.CurrentUser} on {DateTime.Now:MM/dd/yyyy} at {DateTime.Now:hh:mm:ss tt}";
        }

        public async Task<SnapShot> CaptureView(string comment)
        {
            SnapShot snapshot = null;
            try
            {
                Bitmap image = null;

                image = await Platform_CaptureImage();
                var currentIssue = IssueData;
                var newSnapshot = new SnapShot();
                if (image != null)
                {
                    var stream = new MemoryStream();
                    image.Save(stream, ImageFormat.Png);
                    stream.Position = 0;
                    image.Dispose();
                    image = null;
                    newSnapshot.Comment = comment;
                    newSnapshot.ImgBin = stream.ToArray();
                    stream.Dispose();
                }

                newSnapshot.Save();
                currentIssue.AddChild(newSnapshot);
                UpdatePhotoCount();
                snapshot = newSnapshot;
            }
            catch (Exception e)
            {
                ParentViewModel.AlertUser("Error Capturing Image", e.Message);
                Log.LogException(e);
            }
            return snapshot;
        }

        public StatusesViewModel StatusesContext
        {
            get => this.GetValue<StatusesViewModel>("SetState");
            set => this.SetValue(value, "SetState", null);
        }

        public void SetState(StatusModel selectedStatus)
        {
            Status = selectedStatus.Clone();
            Save();
        }

        internal async Task CloseIssue()
        {
            SetState(StatusesViewModel.Instance.DefaultCompleted);
            await CaptureView(DefaultCompleteComment);
        }

        public bool IsGroupRender
        {
            get => this.GetValue<bool>("IsGroupRender");
            set => this.SetValue(value, "IsGroupRender", null);
        }
    }
}
