/*
 * Drives a panel that lists markup issues from imported PDF documents and keeps them in step with
 * an external markup service, with Revit-specific drawing and copy commands. Importing copies each
 * PDF to a temp file, records it through the database manager and selects it. Each change of
 * SelectedPdf reaches the PropertyChanged handler, which swaps the shared Token, builds a fresh
 * IssueControlViewModel and loads issues on a worker thread. Commands send HTTP requests through
 * one Communicator to read, push or select markups, export the issue list to a spreadsheet, or
 * draw ducts, pipes or conduits from a markup's point list. _userResponse carries the user's
 * Replace or Refresh choice from ImportPdfFile into LoadIssues, and SoftClear and Clean tear the
 * state down.
 */
namespace Daldevik.Core.Mvvm.ViewModels
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Architecture;
    using Autodesk.Revit.DB.Electrical;
    using Autodesk.Revit.DB.Mechanical;
    using Autodesk.Revit.DB.Plumbing;
    using ClosedXML.Excel;
    using Daldevik.Core.Mvvm.ModelViews;
    using Daldevik.Core.Mvvm.Models;
    using Daldevik.Core.Mvvm.Views;
    using Daldevik.Core.Mvvm.Views.Component;
    using static Daldevik.Database.SQLManager;
    using Daldevik.Rvt.APIUtility;
    using Daldevik.Rvt.APIUtility.Extension;
    using Daldevik.Rvt.Core.Revit;
    using Daldevik.Utility;
    using Daldevik.Utility.Extensions;
    using Daldevik.Utility.Mvvm;
    using Daldevik.Utility.Mvvm.ModelViews;
    using Daldevik.Utility.Mvvm.ViewModels;
    using MelbeNix.Sync;
    using MelbeNix.Sync.Models;
    using Microsoft.VisualStudio.PlatformUI;
    using Newtonsoft.Json;
    using RvtApiEx;
    using RvtApiEx.Extension;
    using static RvtApiEx.Extension.Filters;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using MainPage = Daldevik.Mvvm.Views.MainPage;
    using Point = System.Windows.Point;

    public partial class IssueSummaryViewModel : ViewModel
    {
        /// <summary>
        /// Deserialisation target for one entry of the JSON point array in a markup's Contents;
        /// only X and Y are read, in the markup's own page coordinates, which Platform_PastPipes
        /// scales before use.
        /// </summary>
        private class MxPoint
        {
            public double X { get; set; }
            public double Y { get; set; }
        }

        private void Platform_Initialize_Revit()
        {
            // Revit host text for the sheet-name copy action, exposed through SheetLayoutName.
            SheetLayoutName = "Copy Sheet Name";
        }

        public void Platform_CleanSnapShotView()
        {
        }

        private void Platform_SetupCommands_Revit()
        {
            // Wires ShowCopyDialog, which reads the current Revit selection, to its bound command.
            ShowCopyDialogCommand = new DelegateCommand(ShowCopyDialog);
        }

        /// <summary>
        /// Each read of this property builds a new DelegateCommand whose CanExecute always returns
        /// true.
        /// </summary>
        public ICommand CreateSystemFamiliesCommand => new DelegateCommand(CreateSystemFamilies, () => true);

        /// <summary>
        /// async void, because it is bound to a command. Exceptions not caught inside
        /// Platform_PastPipes, such as markup contents that are not a point array, are logged here.
        /// </summary>
        public async void CreateSystemFamilies()
        {
            try
            {
                MarkupModel markup = GetIssueFromBlueBeam();
                await Platform_PastPipes(markup);
            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Error CreateSystemFamilies", DebugLog.Release);
            }
        }

        /// <summary>
        /// Asks the sync service for the active markup through the shared Communicator. Returns the
        /// first markup of a valid reply, or null when the reply is invalid, holds no markups or
        /// the call throws; Platform_PastPipes treats null as nothing to do.
        /// </summary>
        private MarkupModel GetIssueFromBlueBeam()
        {
            try
            {
                var res = new ResponseModel();
                _comm.SendMsg(HttpMethod.Post, "/markup/getactivepath/{clientid}", "", "MelbeNix Insert", SyncSettings.GetProductName(), out res);

                if (res.Valid)
                {
                    return res.Markups.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Error ShowActiveCommand", DebugLog.Release);
            }

            return null;
        }

        /// <summary>
        /// Draws a chain of MEP curves from a markup. The Subject must split on ':' into exactly
        /// six trimmed fields: [0] element kind (Ducts, Pipes or Conduits), [1] and [2] strings
        /// passed to the RevitDraw placers, [3] scale, [4] offset, [5] duct size. The user picks an
        /// origin, the markup points are scaled and placed relative to the first point, and each
        /// new segment is connected to the previous one.
        /// </summary>
        public async Task Platform_PastPipes(MarkupModel markup)
        {
            if (markup == null)
                return;

            // A null result or a value that is not a point array throws here or in the Select
            // below, and the exception goes to the caller.
            var markupPoints = JsonConvert.DeserializeObject<IEnumerable<MxPoint>>(markup.Contents);

            var points = markupPoints.Select(o => new Point(o.X, o.Y)).ToArray();

            // ToArray never returns null, so only an empty array leaves without drawing.
            if (points == null || !points.Any())
                return;

            // All model work runs inside this callback; each early exit calls t.RollBack() before
            // returning, and unexpected exceptions are logged as warnings and rolled back as well.
            await RvtApi.RvtSys.RvtCommand.Execute("Past Command", t =>
            {
                try
                {
                    string[] pars;

                    try
                    {
                        var subject = markup.Subject;
                        if (string.IsNullOrEmpty(subject))
                        {
                            AlertUser("Instructions", "Missing insert attribute.");
                            t.RollBack();
                            return;
                        }

                        // A subject such as Pipes:TypeA:SysB:100:10:0 yields six fields; fewer or
                        // more colons, including a colon inside a value, fail the count check
                        // below.
                        pars = subject.Split(':').Select(o => o.Trim()).ToArray();

                        if (pars.Length != 6)
                        {
                            AlertUser("Instructions", "Insert attribute missing data.");
                            t.RollBack();
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.LogException(ex, Severity.Critical, "Undefined Exception", DebugLog.Release);
                        AlertUser("Instructions", "Insert attribute not in correct format.");
                        t.RollBack();
                        return;
                    }

                    // The switches below accept only Ducts, Conduits and Pipes and roll back on
                    // any other member.
                    var revitElement = pars[0].ToEnum<RevitElement>();
                    XYZ startPickPoint = null;

                    try
                    {
                        // PickPoint throws when the user cancels the pick, so any exception here
                        // is treated as a cancel and rolled back without a message.
                        startPickPoint = RvtApi.UiDoc.Selection.PickPoint("Pick the origin point for the MelbeNix insert.");
                    }
                    catch (Exception)
                    {
                        t.RollBack();
                        return;
                    }

                    MEPCurve existingMepCurve = null;

                    // In a 3D view the existing curve is found by ray tracing; in any other view
                    // by a small box search around the picked point.
                    if (RvtApi.UiDoc.ActiveGraphicalView is View3D c)
                    {
                        var vdir = c.ViewDirection;

                        TraceOptions options = new TraceOptions();
                        switch (revitElement)
                        {
                            case RevitElement.Ducts:
                                options.elfilt = new ElementCategoryFilter(BuiltInCategory.OST_DuctCurves);
                                break;
                            case RevitElement.Conduits:
                                options.elfilt = new ElementCategoryFilter(BuiltInCategory.OST_Conduit);
                                break;
                            case RevitElement.Pipes:
                                options.elfilt = new ElementCategoryFilter(BuiltInCategory.OST_PipeCurves);
                                break;
                            default:
                                t.RollBack();
                                return;
                        }

                        options.Point = startPickPoint;
                        // The ray runs against the view direction, from the picked point into the
                        // model, and only hits elements of the category matching the element kind
                        // being drawn.
                        options.RayDirection = vdir.Negate();

                        var refer = options.TraceElement()?.GetReference();

                        var elemId = refer?.ElementId;

                        if (elemId != null)
                        {
                            existingMepCurve = RvtApi.Doc.GetElement(elemId) as MEPCurve;
                            // On a hit the origin moves to the hit point with Z forced to 0, so
                            // the new run starts where the ray met the existing element; if that
                            // element is not an MEPCurve, existingMepCurve stays null.
                            startPickPoint = new XYZ(refer.GlobalPoint.X, refer.GlobalPoint.Y, 0);
                        }
                    }
                    else
                    {
                        // The outline spans 0.1 either side of the picked point in X and Y, with
                        // both corners at the point's Z; the first MEPCurve whose bounding box
                        // meets it is taken, whatever its category.
                        var filterBb = new BoundingBoxIntersectsFilter(new Outline(startPickPoint.Add(new XYZ(-0.1, -0.1, 0)), startPickPoint.Add(new XYZ(0.1, 0.1, 0))));
                        existingMepCurve = new FilteredElementCollector(RvtApi.Doc).WherePasses(filterBb).OfClass(typeof(MEPCurve)).ToElements().Cast<MEPCurve>().FirstOrDefault();
                    }

                    var scale = 1d;
                    var pageResolusion = markup.PageResolusion;

                    // A field containing a double quote is read as "paper=model" lengths parsed
                    // with the document's units; any other field is read as a single number with
                    // units stripped.
                    if (pars[3].Contains("\""))
                    {
                        var unit = RvtApi.Doc.GetUnits();
                        var scaleParts = pars[3].Split('=');
                        var paperUnit = 1d;
                        var modelUnit = 1d;
                        var error = "";

                        // TryParse leaves error empty on success. The model part is parsed only
                        // when the paper part parsed, so a paper error is not overwritten.
                        UnitFormatUtils.TryParse(unit, SpecTypeId.Length, scaleParts[0], out paperUnit, out error);

                        if (scaleParts.Length == 2 && string.IsNullOrEmpty(error))
                            UnitFormatUtils.TryParse(unit, SpecTypeId.Length, scaleParts[1], out modelUnit, out error);

                        if (!string.IsNullOrEmpty(error))
                        {
                            AlertUser("Error", "Scale unit not parsable\r\n" + error);
                            t.RollBack();
                            return;
                        }
                        // Example: paperUnit 0.5, modelUnit 10 and pageResolusion 72 give 1 / 0.5
                        // = 2, times 10 = 20, times 0.0833333 = 1.666666, divided by 72, a scale
                        // of about 0.02315. With no '=' part, modelUnit stays 1.
                        scale = 1d / paperUnit * modelUnit * 0.0833333 / pageResolusion;
                    }
                    else
                    {
                        // Plain form: the number is divided by
                        // MathConstants.MMToPixel(pageResolusion) and multiplied by the fixed
                        // factor; for example 100 with an MMToPixel result of 2 gives 100 / 2 *
                        // 0.00328084 = 0.164042.
                        scale = pars[3].StripUnits().ToDouble() * 1d / MathConstants.MMToPixel(pageResolusion) * 0.00328084;
                    }

                    // The offset is passed unchanged to every placer call.
                    var offset = pars[4].StripUnits().ToDouble();

                    // Scaling is uniform in X and Y about the page origin; moving the run to the
                    // pick point happens further down.
                    Func<Point, Point> scalePoint = x => new Point(x.X * scale, x.Y * scale);

                    var tempPoints = new List<XYZ>();

                    points = points.Select(point => scalePoint(point)).ToArray();

                    for (var i = 0; i < points.Length; i++)
                    {
                        // Each point is made relative to the first, so the first markup point
                        // lands exactly on the picked origin. Example: scaled points (5,10) and
                        // (20,10) become (0,0) and (15,0).
                        var val = (points[i] - points[0]);
                        tempPoints.Add(new XYZ(val.X, val.Y, 0));
                    }

                    // One line per consecutive pair of points, so n points give n - 1 segments and
                    // a single point draws nothing. Two coincident points make Line.CreateBound
                    // throw, which the outer catch rolls back.
                    var curGroup = new List<Curve>();

                    for (var i = 1; i < tempPoints.Count; i++)
                    {
                        // Adding the picked point moves the run into place; continuing the example
                        // with origin P, the segment runs from P to P + (15,0,0).
                        var start = tempPoints[i - 1].Add(startPickPoint);
                        var end = tempPoints[i].Add(startPickPoint);
                        var line = Line.CreateBound(start, end);
                        curGroup.Add(line);
                    }

                    RevitDraw rd = new RevitDraw();
                    Connector connector = null;

                    if (existingMepCurve != null)
                    {
                        // Connector of the existing curve for the start point, as chosen by
                        // GetMepCurveConnector, used as the upstream connection of the first new
                        // segment.
                        connector = existingMepCurve.GetMepCurveConnector(startPickPoint);
                    }

                    // Each placer returns a connector that is fed into the next call, chaining the
                    // segments end to end. Ducts also use pars[5] as size; conduits use neither
                    // pars[2] nor pars[5].
                    foreach (var curve in curGroup)
                    {
                        switch (revitElement)
                        {
                            case RevitElement.Ducts:
                                var ductSize = pars[5].StripUnits().ToDouble();
                                connector = rd.PlaceDuct(pars[1], curve, null, pars[2], connector, offset, ductSize);
                                break;
                            case RevitElement.Conduits:
                                connector = rd.PlaceConduit(pars[1], curve, null, connector, offset);
                                break;
                            case RevitElement.Pipes:
                                connector = rd.PlacePipe(pars[1], curve, null, pars[2], connector, offset);
                                break;
                            // In views other than 3D an unsupported kind first fails here, on the
                            // first segment, so nothing is placed before the rollback.
                            default:
                                t.RollBack();
                                return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.LogException(ex, Severity.Warning, "Error PastPipes", DebugLog.Release);
                    t.RollBack();
                }
            }, TransactionKind.WithoutTransaction);
        }

        public ICommand ShowCopyDialogCommand
        {
            get => GetValue<ICommand>();
            set => SetValue(value);
        }

        /// <summary>
        /// Copies the current sheet name to the clipboard and posts a status note, but only when
        /// RevitManager returns a non-empty name.
        /// </summary>
        private void Platform_CopySheetTitle_Revit()
        {
            var rm = new RevitManager(null);
            var val = rm.CopyCurrentViewSheetName();
            if (!string.IsNullOrEmpty(val))
            {
                Clipboard.SetText(val);
                SetStatusNote("View Name copied");
            }
        }

        /// <summary>
        /// Builds one text line per selected element and shows the distinct lines in a dialog. For
        /// MEP curves a line holds family and type, system type name, active view scale and two
        /// size fields, joined with " : "; a curve with no system gets an empty system field.
        /// </summary>
        public void ShowCopyDialog()
        {
            try
            {
                var revitList = new List<string>();

                if (RvtApi.UiDoc.Selection.GetElementIds().Any())
                {
                    var ids = RvtApi.UiDoc.Selection.GetElementIds();
                    foreach (var item in ids)
                    {
                        List<string> text = new List<string>();
                        var elem = RvtApi.Doc.GetElement(item);

                        // Elements with no category add no line.
                        if (elem.Category != null)
                        {
                            if (
                               elem is FamilyInstance ||
                               elem is DetailCurve ||
                               elem is Wall ||
                               elem is Pipe ||
                               elem is Duct ||
                               elem is MEPCurve ||
                               elem is Floor ||
                               elem is Railing ||
                               elem is CableTray)
                            {
                                // In-place family instances are skipped; the alert appears only
                                // when exactly one element is selected, so in a larger selection
                                // they are skipped silently.
                                if (elem is FamilyInstance fa)
                                {
                                    if (fa.Symbol.Family.IsInPlace)
                                    {
                                        if (ids.Count == 1)
                                            AlertUser("Unsupported", "In Place Family Models are not supported");
                                        continue;
                                    }
                                }
                                else if (elem is DetailCurve dc)
                                {
                                    // Detail curves start their line with name and line style;
                                    // that text is dropped if the family-and-type value below is
                                    // empty.
                                    text.Add($"{dc.Name}:{dc.LineStyle.Name}");
                                }
                            }

                            // Elements outside the type list above still come through here. When
                            // the parameter is missing the line is still added, holding any
                            // detail-curve text or nothing at all.
                            var famParam = elem.get_Parameter(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM);

                            if (famParam != null)
                            {
                                var familyAndType = famParam.AsValueString();

                                if (string.IsNullOrEmpty(familyAndType))
                                    continue;

                                text.Add(familyAndType);
                                if (elem is MEPCurve mepCurve)
                                {
                                    text.Add(mepCurve.MEPSystem == null ? "" : elem.Document.GetElement(mepCurve.MEPSystem.GetTypeId()).Name);
                                    text.Add(RvtApi.UiDoc.ActiveGraphicalView.GetScale().ToString());

                                    // Pipes and conduits add a diameter plus an empty field and
                                    // ducts add width and height, so those three kinds all yield
                                    // the same field count; other MEP curves add no size fields.
                                    if (elem is Pipe)
                                    {
                                        text.Add(elem.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).AsValueString());
                                        text.Add("");
                                    }
                                    else if (elem is Duct)
                                    {
                                        text.Add(elem.get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM).AsValueString());
                                        text.Add(elem.get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM).AsValueString());
                                    }
                                    else if (elem is Conduit)
                                    {
                                        text.Add(elem.get_Parameter(BuiltInParameter.RBS_CONDUIT_DIAMETER_PARAM).AsValueString());
                                        text.Add("");
                                    }
                                }
                            }

                            revitList.Add(string.Join(" : ", text));
                        }
                    }
                }
                if (revitList.Any())
                {
                    CopyDialogView copyDialog = new CopyDialogView();

                    // Distinct collapses identical lines, so ten pipes of the same type, system
                    // and size show as one entry.
                    revitList.Distinct().ForEach(o => copyDialog.ViewModel.Children.Add(new FilterItemModelView
                    {
                        Title = o
                    }));

                    AskUser("Family and Type", "List of Selected Families and Types", ViewButtons.Close,
                        MessageIcon.Information, copyDialog);
                }
                else
                {
                    (MainPage.Instance.ViewModel.CurrentView.DataContext as IssueSummaryViewModel).SetStatusNote(
                        "Please select an element first");
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Error {ShowCopyDialog}", DebugLog.Release);
            }
        }

        /// <summary>
        /// Revit layout: hides the elements bound to SAVisibility and lets the first grid column
        /// size to its content.
        /// </summary>
        internal void Platform_IssueSummeryLoaded_Revit()
        {
            SAVisibility = Visibility.Collapsed;
            issueSumView.gridparent.ColumnDefinitions[0].Width = GridLength.Auto;
        }

        /// <summary>
        /// Replaced on each document change by AddIssueViewControl and null until a document has
        /// been selected; most commands check it before use.
        /// </summary>
        public IssueControlViewModel IssueControlContext { get; set; }

        /// <summary>
        /// True while the change handler awaits LoadIssues.
        /// </summary>
        public bool LoadingPDF
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public string SheetLayoutName
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string FootNote
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string StatusNote
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string Version
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public SnapShotView SnapShotControl
        {
            get => GetValue<SnapShotView>();
            set => SetValue(value);
        }

        public void LoadPDFView()
        {
            SnapShotControl = new SnapShotView();
        }

        public bool OpenProjectListPop
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public bool SaveProjectPop
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        /// <summary>
        /// Clears StatusNote once it fires; the 10 second interval is set in the constructor.
        /// </summary>
        private System.Timers.Timer _statusNoteTimer = new System.Timers.Timer();
        /// <summary>
        /// Single client for every call this class makes to the sync service.
        /// </summary>
        private Communicator _comm = new Communicator();

        public ObservableRangeCollection<ProjectViewModel> ProjectList { get; set; } = new ObservableRangeCollection<ProjectViewModel>();
        /// <summary>
        /// False only after UpdateTitle finds a database path without "temp"; SoftClear sets it
        /// back to true.
        /// </summary>
        public bool IsTempProject = true;

        public ObservableRangeCollection<PdfDocument> PdfDocs { get; set; } = new ObservableRangeCollection<PdfDocument>();

        /// <summary>
        /// The cast throws if UiView is not an IssueSummaryView, so members using it need the view
        /// model built with that view.
        /// </summary>
        private IssueSummaryView issueSumView => (IssueSummaryView)UiView;

        public IssueSummaryViewModel(FrameworkElement uc) : base(uc)
        {
            _statusNoteTimer.Interval = 10000;

            // Index 0 is a hidden header entry; AddRecentProject skips it and inserts real
            // projects at index 1.
            ProjectList.Add(new ProjectViewModel { Title = "Recent Projects", IsVisible = false });

            Version = "Ver. " + AssemblyName.GetAssemblyName(FileUtility.GetAssemblyPath()).Version.ToString();

            RemovePdfCommand = new DelegateCommand(RemovePdf);
            ImportPdfCommand = new DelegateCommand(ImportPdf);
            RefreshPdfCommand = new DelegateCommand(RefreshPdf);
            CopySheetTitleCommand = new DelegateCommand(CopySheetTitle);
            AbortImportCommand = new DelegateCommand(AbortImport);
            StartSyncAppCommand = new DelegateCommand(StartSyncApp);
            UpdateStatusCommand = new DelegateCommand(UpdateStatus);
            SyncMarkupsCommand = new DelegateCommand(SyncMarkups);
            ExportSpreadsheetCommand = new DelegateCommand(ExportSpreadsheet);
            ShowActiveCommand = new DelegateCommand(ShowActive);
            HighlightActiveCommand = new DelegateCommand(HighlightActive);
            Platform_SetupCommands();
        }

        public IssueSummaryViewModel() : this(null)
        {
        }

        public ICommand StartSyncAppCommand
        {
            get => GetValue<ICommand>();
            set => SetValue(value);
        }

        /// <summary>
        /// Registers WpfUtil.ResolveAssembly only around the two requests. The open request is sent
        /// only when the ping reply is valid, and its own result is not acted on.
        /// </summary>
        public void StartSyncApp()
        {
            AppDomain.CurrentDomain.AssemblyResolve += WpfUtil.ResolveAssembly;
            var res = new ResponseModel();

            _comm.SendMsg(HttpMethod.Get, "/ping/{clientid}", "", "", SyncSettings.GetProductName(), out res);
            if (res.Valid)
            {
                _comm.SendMsg(HttpMethod.Post, "/app/open/{clientid}", "", "", SyncSettings.GetProductName(), out res);
                _ = res.Valid;
            }
            AppDomain.CurrentDomain.AssemblyResolve -= WpfUtil.ResolveAssembly;
        }

        public ICommand UpdateStatusCommand
        {
            get => GetValue<ICommand>();
            set => SetValue(value);
        }

        /// <summary>
        /// Reads markup states from the service and copies them onto matching issues. A markup
        /// matches the first issue whose AnnotID is a prefix of the markup's name. A status is
        /// looked up by both GroupKey and StatusLevel; a markup with no StatusLevel still saves the
        /// issue unchanged, while an unknown status posts a note and skips saving that issue.
        /// </summary>
        public void UpdateStatus()
        {
            try
            {
                ResponseModel res = new ResponseModel();
                _comm.SendMsg(HttpMethod.Post, "/markup/read/{clientid}", "", "", SyncSettings.GetProductName(), out res);

                if (res.Valid)
                {
                    SelectedPdf.LoadCustomStatus();

                    foreach (var m in res.Markups)
                    {
                        if (IssueControlContext != null)
                        {
                            var issueModel = IssueControlContext.Children.FirstOrDefault(o => m.Name.StartsWith(((Issue)o.OriginalModel).AnnotID)) as IssueModelView;
                            if (issueModel != null)
                            {
                                if (!string.IsNullOrEmpty(m.StatusLevel))
                                {
                                    var stat = StatusesViewModel.Instance.StatusesModels.SelectMany(o => o.Statuses).FirstOrDefault(o => o.GroupKey == m.GroupKey && o.Level == m.StatusLevel);

                                    if (stat != null)
                                    {
                                        // The clone, not the shared status definition, receives
                                        // the markup's date.
                                        issueModel.Status = stat.Clone();
                                        issueModel.Status.StateDate = m.StatusDate;
                                    }
                                    else
                                    {
                                        SetStatusNote("Some statuses missing - PDF document needs to be refreshed.");
                                        continue;
                                    }
                                }

                                issueModel.Save();
                                // Saved once per matched markup rather than once after the loop.
                                SelectedPdf.Save();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Error UpdateStatusCommand", DebugLog.Release);
            }
        }

        public ICommand SyncMarkupsCommand
        {
            get => GetValue<ICommand>();
            set => SetValue(value);
        }

        /// <summary>
        /// Sends one update per issue, with AnnotID, assignee and custom status, in a single
        /// setstatus request. Update runs on each issue's data before the request, whatever the
        /// request's outcome. On an invalid reply the message is shown, a read for the selected
        /// PDF's source path is requested, and the document is saved.
        /// </summary>
        public void SyncMarkups()
        {
            try
            {
                if (IssueControlContext == null)
                    return;

                // The cast throws if any child is not an IssueModelView; the catch below logs it.
                var markups = IssueControlContext.Children.Cast<IssueModelView>().ToList();

                var res = new ResponseModel();
                var statArg = new StatusArgumentModel();

                foreach (var m in markups)
                {
                    var issueData = m.IssueData;

                    var item = new MarkupUpdateModel()
                    {
                        MarkupName = issueData.AnnotID,
                        Assignee = issueData.Assignee,
                        Status = issueData.CustomStatus.Name,
                        GroupKey = issueData.CustomStatus.GroupKey
                    };

                    statArg.MarkupUpdate.Add(item);

                    issueData.Update();
                }

                _comm.SendMsg(HttpMethod.Post, "/markup/setstatus/{clientid}", "", statArg.ToJson(), SyncSettings.GetProductName(), out res);

                if (!res.Valid)
                {
                    MessageBox.Show(res.Message);
                    _comm.SendMsg(HttpMethod.Post, "/markup/read/{clientid}", SelectedPdf.SourcePath, "", SyncSettings.GetProductName(), out res);
                    SelectedPdf.Save();
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Error SyncMarkupsCommand", DebugLog.Release);
            }
        }

        public ICommand ExportSpreadsheetCommand
        {
            get => GetValue<ICommand>();
            set => SetValue(value);
        }

        /// <summary>
        /// Asks for a target .xlsx path. For an existing file, Yes replaces it with a new workbook,
        /// No appends to its Markups sheet, and Cancel or closing the box stops the export.
        /// </summary>
        public void ExportSpreadsheet()
        {
            try
            {
                if (IssueControlContext == null)
                    return;

                var path = FileUtility.SaveFilePath(FileExtension.xlsx);

                if (string.IsNullOrEmpty(path))
                    return;

                bool append = false;

                if (System.IO.File.Exists(path))
                {
                    var res = System.Windows.Forms.MessageBox.Show("Would you like to overwrite the file? Select YES to overwrite, NO to append to the existing worksheet and CANCEL to cancel export.", "Information", System.Windows.Forms.MessageBoxButtons.YesNoCancel);
                    if (res == System.Windows.Forms.DialogResult.No)
                        append = true;
                    else if (res == System.Windows.Forms.DialogResult.Cancel)
                        return;
                }

                if (append)
                {
                    using (var workbook = new XLWorkbook(path))
                    {
                        var worksheet = workbook.Worksheets.Where(x => x.Name == "Markups")
                            .FirstOrDefault();

                        // A workbook without a Markups sheet gets a new one, and append is
                        // switched off so DumpData writes the header row first.
                        if (worksheet == null)
                        {
                            worksheet = workbook.Worksheets.Add("Markups");
                            append = false;
                        }

                        DumpData(worksheet, append);
                        workbook.Save();
                    }
                }
                else
                {
                    using (XLWorkbook workbook = new XLWorkbook())
                    {
                        var worksheet = workbook.Worksheets.Add("Markups");
                        DumpData(worksheet, append);
                        workbook.SaveAs(path);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Error SyncMarkupsCommand", DebugLog.Release);
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error");
            }
        }

        /// <summary>
        /// Writes a 16-column row per issue under a header row, or in append mode after the last
        /// used row. The header order and the data loop order must stay in step. The file name and
        /// path columns come from SelectedPdf, so every row names the selected document.
        /// </summary>
        private void DumpData(IXLWorksheet worksheet, bool append)
        {
            var markups = IssueControlContext.Children.Cast<IssueModelView>().ToList();

            var col = 1;
            var row = 1;

            if (!append)
            {
                worksheet.Cell(row, col++).Value = "ID";
                worksheet.Cell(row, col++).Value = "Subject";
                worksheet.Cell(row, col++).Value = "Assignee";
                worksheet.Cell(row, col++).Value = "Status";
                worksheet.Cell(row, col++).Value = "Status Group";
                worksheet.Cell(row, col++).Value = "Status Name";
                worksheet.Cell(row, col++).Value = "Issue Type";
                worksheet.Cell(row, col++).Value = "Created";
                worksheet.Cell(row, col++).Value = "Modified";
                worksheet.Cell(row, col++).Value = "Modified 2";
                worksheet.Cell(row, col++).Value = "Page";
                worksheet.Cell(row, col++).Value = "Page Name";
                worksheet.Cell(row, col++).Value = "Contents";
                worksheet.Cell(row, col++).Value = "Layer";
                worksheet.Cell(row, col++).Value = "File Name";
                worksheet.Cell(row, col++).Value = "File Path";
                row++;
            }
            else
            {
                // Scans column 1 downward for the first empty cell. Example: rows 1 to 5 filled
                // and row 6 empty: the check on row 6 leaves row at 7, the decrement sets it back
                // to 6, and writing starts there. A gap inside the sheet stops the scan at that
                // gap.
                while (row < 100000)
                {
                    if (string.IsNullOrEmpty(worksheet.Cell(row++, col).Value.ToString()))
                    {
                        row--;
                        break;
                    }
                }
                // Reached only when rows 1 to 99999 are all non-empty; nothing is written.
                if (row == 100000)
                {
                    System.Windows.Forms.MessageBox.Show("Could not identify the cell where to start appending the data. Nothing was exported.", "Information");
                    return;
                }
            }

            foreach (var markup in markups)
            {
                col = 1;
                var issueData = markup.IssueData;

                worksheet.Cell(row, col++).Value = issueData.AnnotID;
                worksheet.Cell(row, col++).Value = issueData.Subject;
                worksheet.Cell(row, col++).Value = issueData.Assignee;
                // The Status column combines group and name as "Group > Name"; the next two
                // columns repeat them separately.
                worksheet.Cell(row, col++).Value = issueData.CustomStatus.Group + " > " + issueData.CustomStatus.Name;
                worksheet.Cell(row, col++).Value = issueData.CustomStatus.Group;
                worksheet.Cell(row, col++).Value = issueData.CustomStatus.Name;
                worksheet.Cell(row, col++).Value = issueData.IssueType.ToString();
                worksheet.Cell(row, col++).Value = issueData.CustomStatus.CreatedDate;
                worksheet.Cell(row, col++).Value = issueData.CustomStatus.ModifiedDate;
                worksheet.Cell(row, col++).Value = issueData.ModifiedDate;
                worksheet.Cell(row, col++).Value = issueData.PageModel.Title;
                worksheet.Cell(row, col++).Value = issueData.PageModel.Name;
                worksheet.Cell(row, col++).Value = issueData.Contents;
                worksheet.Cell(row, col++).Value = issueData.Layer;
                worksheet.Cell(row, col++).Value = SelectedPdf.FileName;
                worksheet.Cell(row, col++).Value = SelectedPdf.SourcePath;
                row++;
            }
        }

        public ICommand ShowActiveCommand
        {
            get => GetValue<ICommand>();
            set => SetValue(value);
        }

        /// <summary>
        /// Asks the service for the active markup and selects the issue whose AnnotID is a prefix
        /// of its name, the same rule UpdateStatus uses.
        /// </summary>
        public void ShowActive()
        {
            try
            {
                ResponseModel res = new ResponseModel();
                _comm.SendMsg(HttpMethod.Post, "/markup/getactive/{clientid}", "", "", SyncSettings.GetProductName(), out res);

                if (res.Valid)
                {
                    var m = res.Markups.FirstOrDefault();

                    Console.WriteLine(m.Name);

                    if (IssueControlContext == null)
                        return;

                    var issueModel = IssueControlContext.Children.FirstOrDefault(o => m.Name.StartsWith(((Issue)o.OriginalModel).AnnotID)) as IssueModelView;

                    if (issueModel == null)
                        return;

                    // Sets both the controller's selection and the issue's own Selected flag.
                    IssueControlContext.SelectedModel = issueModel;
                    IssueControlContext.SelectedModel.Selected = true;
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Error ShowActiveCommand", DebugLog.Release);
            }
        }

        public ICommand HighlightActiveCommand
        {
            get => GetValue<ICommand>();
            set => SetValue(value);
        }

        /// <summary>
        /// Builds a status update for the selected issue using Status.ToString() rather than the
        /// custom status name; returns early when nothing is selected.
        /// </summary>
        public void HighlightActive()
        {
            try
            {
                ResponseModel res = new ResponseModel();

                if (IssueControlContext == null)
                    return;

                var issue = IssueControlContext.SelectedModel?.IssueData;

                if (issue == null)
                    return;

                var markups = IssueControlContext.Children.Cast<IssueModelView>().ToList();

                var statArg = new StatusArgumentModel();

                var item = new MarkupUpdateModel()
                {
                    MarkupName = issue.AnnotID,
                    Assignee = issue.Assignee,
                    Status = issue.Status.ToString()
                };

                statArg.MarkupUpdate.Add(item);
            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Error HighlightActiveCommand", DebugLog.Release);
            }
        }

        /// <summary>
        /// Shows the message in StatusNote and starts the timer; the Elapsed handler clears it.
        /// </summary>
        public void SetStatusNote(string message)
        {
            StatusNote = message;
            _statusNoteTimer.Start();
            _statusNoteTimer.Elapsed += StatusNoteTimer_Elapsed;
        }

        /// <summary>
        /// Unsubscribes itself and stops the timer. System.Timers.Timer raises Elapsed on a
        /// thread-pool thread, so StatusNote is set off the UI thread here.
        /// </summary>
        private void StatusNoteTimer_Elapsed(object sender, EventArgs e)
        {
            _statusNoteTimer.Elapsed -= StatusNoteTimer_Elapsed;
            _statusNoteTimer.Stop();
            StatusNote = "";
        }

        /// <summary>
        /// Must run once the view is attached: it reads ImgZoomer from issueSumView, and the
        /// handler subscribed here uses ImgZoomerControl on every SelectedPdf change. UpdateTitle
        /// runs first so Title reflects the database path.
        /// </summary>
        public void Initialize()
        {
            UpdateTitle();

            Platform_Initialize();

            PropertyChanged += IssueSummaryViewModel_PropertyChanged;

            ImgZoomerControl = issueSumView.ImgZoomer;
            ImgZoomerControl.ImgZoomer.DoubleClick += ImgZoomerControl_DoubleClick;
        }

        /// <summary>
        /// On each SelectedPdf change: clears the viewer, swaps Token, cleans the old issue list
        /// and, for a non-null document, builds a new IssueControlViewModel and loads its issues
        /// off the UI thread. Changes arriving while IsBusy or IsImporting is set are dropped.
        /// async void, so all exceptions are caught and logged here.
        /// </summary>
        public async void IssueSummaryViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(SelectedPdf))
                {
                    if (IsBusy || IsImporting)
                        return;

                    IsBusy = true;

                    // Dispatcher.Invoke runs the reset on the viewer's thread, whichever thread
                    // raised the change.
                    ImgZoomerControl.Dispatcher.Invoke(() =>
                    {
                        ImgZoomerControl.ImgSource = null;
                        ImgZoomerControl.ImgZoomer.Reset();
                    });

                    // The old source is cancelled and replaced before the new issue control
                    // exists, so AddIssueViewControl hands it the fresh one.
                    Token.Cancel();
                    Token = new CancellationTokenSource();

                    // Awaiting the delay returns control to the code that raised the change; the
                    // rest runs as a continuation.
                    await Task.Delay(1);

                    IssueControlContext?.Clean();

                    if (SelectedPdf != null)
                    {
                        // Restores the view saved when a detail view was opened, if there is one,
                        // before the new list is added.
                        GoBack();
                        SelectedPdf.ResetPage();
                        SelectedPdf.LoadCustomStatus();
                        IssueControlContext = AddIssueViewControl();

                        LoadingPDF = true;

                        // LoadIssues runs on the thread pool and adds its items back through the
                        // Children dispatcher.
                        await Task.Run(async () =>
                        {
                            await LoadIssues(SelectedPdf);
                        });

                        LoadingPDF = false;
                    }

                    // The filter panel shows only while a document is selected.
                    if (IssueControlContext != null)
                        IssueControlContext.ShowFilterPanel = SelectedPdf != null;
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Undefined Exception", DebugLog.Release);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Only IsImporting counts here, not IsBusy; the user is told to wait.
        /// </summary>
        public bool CheckIsBusy()
        {
            if (IsImporting)
            {
                AlertUser("Importing", "Please wait to finish importing markups.");
                return true;
            }

            return false;
        }

        public bool IsImporting
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        /// <summary>
        /// Two paths. A document with no stored pages, or any pending answer above Cancel in
        /// _userResponse, has its issues generated from the PDF, in refresh mode only for Refresh.
        /// Otherwise stored pages are read one by one, honouring Token, and their issues added in
        /// one batch. The answer is reset to Cancel after use, and clean-up after the try runs even
        /// when an exception was logged.
        /// </summary>
        private async Task LoadIssues(PdfDocument pdfDocModel)
        {
            var progressModel = new ProgressBarModelView();

            try
            {
                if (pdfDocModel != null)
                {
                    IsImporting = true;

                    var pages = pdfDocModel.GetChildren<PdfPage>();

                    progressModel.ParentViewModel = this;
                    progressModel.Mode = ProgressBarModelView.CountMode.Customized;
                    progressModel.ShowProgress = true;
                    ProgressModels.Add(progressModel);

                    // With Cancel 1, Replace 4, Remove 8 and Refresh 16, any answer other than
                    // plain Cancel compares greater than 1; the unset default 0 does not.
                    if (pages.Count() == 0 || _userResponse > AskButtons.Cancel)
                    {
                        pdfDocModel.GenerateIssueModels(this, IssueControlContext, _userResponse == AskButtons.Refresh);
                        pdfDocModel.Update();
                        _userResponse = AskButtons.Cancel;
                    }
                    else
                    {
                        var pagecount = pages.Count();
                        progressModel.Maximum = pagecount;

                        var issueModels = new List<ModelView>();

                        for (int i = 0; i < pagecount; i++)
                        {
                            progressModel.UpdateProgress(i + 1, "Loading Issues...");

                            var pageModel = pages.ElementAt(i);

                            if (Token.IsCancellationRequested)
                                break;

                            // A page may point to another document row; that row is loaded and
                            // used for this page and following ones until the key changes again.
                            if (pdfDocModel == null || pdfDocModel.Id != pageModel.FKey_PdfDocument)
                                pdfDocModel = Globals.DBManager.GetModel<PdfDocument>(pageModel.FKey_PdfDocument);
                            pageModel.DocumentModel = pdfDocModel;
                            pageModel.ConvertFromDb();

                            // In the standalone app the first page is rendered while loading so that
                            // a page is visible straight away.
                            if (i == 0 && Globals.PlatformType == Platform.SA)
                            {
                                pageModel.Render(true);
                                IssueControlContext.SetCurrentPdfPage(pageModel);
                            }

                            var issues = pageModel.GetChildren<Issue>().Where(o => !o.IsUnknownIssue).ToList();

                            // Each issue keeps the dictionary of the annotation with its AnnotID
                            // on the page being loaded.
                            issues.ForEach(o => o.AnnotDic = pageModel.GetAnnotation(o.AnnotID).getAnnotDictionary());

                            issueModels.AddRange(issues.ToViewModel(IssueControlContext));
                        }

                        // Items are collected off the UI thread and added in one dispatcher call,
                        // so the bound list changes on its own thread and once per load.
                        IssueControlContext.Children.Dispatcher.Invoke(() =>
                        {
                            foreach (ModelView item in issueModels)
                            {
                                IssueControlContext.Children.Add(item);
                            }
                        });
                    }

                    // Runs even after a cancelled load; filtering and sorting are skipped in that
                    // case.
                    IssueControlContext.CheckViewPages();

                    if (!Token.IsCancellationRequested)
                    {
                        IssueControlContext.FilterModels();
                        IssueControlContext.SortModels();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Error Importing PDF", DebugLog.Release);
            }

            // Outside the try, so IsImporting and the progress bar are reset after a logged
            // failure as well.
            IsImporting = false;
            progressModel.ShowProgress = false;
            await ProgressModels.RemoveAsync(progressModel);
        }

        /// <summary>
        /// Replaces IssueControlContext, shares the current Token instance with it, points the PDF
        /// viewer at it and shows its view. IssueControlView is not an IssueDetailView, so AddView
        /// does not push the previous view.
        /// </summary>
        public IssueControlViewModel AddIssueViewControl()
        {
            IssueControlContext = new IssueControlViewModel(new IssueControlView());

            IssueControlContext.SetParentViewModel(this);
            IssueControlContext.Token = Token;
            ImgZoomerControl.IssueController = IssueControlContext;

            IssueControlContext.SetupFilterView();
            AddView(IssueControlContext.UiView);

            return IssueControlContext;
        }

        /// <summary>
        /// Restores the view saved when a detail view was opened; with an empty stack it does
        /// nothing.
        /// </summary>
        public override void GoBack()
        {
            if (ViewStack.Count > 0)
            {
                var prevView = ViewStack.Pop();
                AddView(prevView);
            }
        }

        public ICommand AbortImportCommand
        {
            get => GetValue<ICommand>();
            set => SetValue(value);
        }

        /// <summary>
        /// AskToAbortImport is true while the question is open. On Yes the token is cancelled and
        /// replaced three seconds later, so code reading Token during that time sees the cancelled
        /// source.
        /// </summary>
        public async void AbortImport()
        {
            try
            {
                AskToAbortImport = true;

                if (AskUser("Abort!", "Do you want to abort Importing", ViewButtons.Yes | ViewButtons.No, MessageIcon.Warning) == ViewButtons.No)
                    return;

                Token.Cancel();
                await Task.Delay(3000);
                Token = new CancellationTokenSource();
            }
            catch (Exception ex)
            {
                Globals.Break();
                Log.LogException(ex, Severity.Critical, "Error AbortImport", DebugLog.Release);
            }
            finally
            {
                AskToAbortImport = false;
            }
        }

        public bool AskToAbortImport;
        /// <summary>
        /// Answer from the last duplicate prompt, with Cancel meaning none pending; set by
        /// ImportPdfFile, read and reset by LoadIssues.
        /// </summary>
        private AskButtons _userResponse;

        /// <summary>
        /// Bit values, so AskRemoveCurrentPDF can combine buttons with | and LoadIssues can compare
        /// the stored answer against Cancel.
        /// </summary>
        public enum AskButtons
        {
            Cancel = 1,
            Replace = 4,
            Remove = 8,
            Refresh = 16
        }

        /// <summary>
        /// Only detail views push the outgoing view, so GoBack returns from a detail view to the
        /// list it came from; other views just replace CurrentView. Example: list, then detail,
        /// then GoBack shows the list again.
        /// </summary>
        public override void AddView(FrameworkElement view)
        {
            if (view is IssueDetailView)
            {
                ViewStack.Push(CurrentView);
            }
            CurrentView = view;
        }

        public void Save()
        {
            IssueControlContext.Save();
        }

        public Visibility SAVisibility
        {
            get => GetValue<Visibility>();
            set => SetValue(value);
        }

        public ICommand RemovePdfCommand
        {
            get => GetValue<ICommand>();
            set => SetValue(value);
        }

        /// <summary>
        /// Removes the selected document after confirmation. If any progress bar is visible the
        /// load is cancelled instead and nothing is removed, so the user has to remove again. The
        /// handler is detached around the removal so clearing SelectedPdf does not start a load,
        /// and a neighbour is selected afterwards.
        /// </summary>
        public async void RemovePdf()
        {
            try
            {
                if (CheckIsBusy())
                    return;

                if (SelectedPdf == null)
                    return;

                if (AskRemoveCurrentPDF(AskButtons.Remove) == AskButtons.Cancel)
                    return;

                if (ProgressModels.Any(o => o.ShowProgress))
                {
                    Token.Cancel();
                    return;
                }

                PropertyChanged -= IssueSummaryViewModel_PropertyChanged;

                // Index of the neighbour to select: the previous entry, or 0 when the first is
                // removed. Example: removing index 2 of four selects index 1; removing index 0
                // selects what was index 1, now at 0.
                int i = PdfDocs.IndexOf(SelectedPdf);
                if (i > 0)
                    i--;

                SelectedPdf.Terminate();
                PdfDocs.Remove(SelectedPdf);

                // Setting null disposes of the document through the SelectedPdf setter.
                SelectedPdf = null;
                await Task.Delay(1000);

                PropertyChanged += IssueSummaryViewModel_PropertyChanged;

                // Selecting the neighbour with the handler attached loads its issues.
                if (PdfDocs.Any())
                {
                    SelectedPdf = PdfDocs[i];
                }
                else
                {
                    // SoftClear detaches the handler attached just above, so it is attached again
                    // here.
                    SoftClear();
                    PropertyChanged += IssueSummaryViewModel_PropertyChanged;
                    SelectedPdf = null;
                    CurrentView = null;
                    ImgZoomerControl.ImgSource = null;
                }
                GC.Collect();
            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Error {RemovePdf}", DebugLog.Release);
            }

        }

        /// <summary>
        /// A database path containing "temp" in any case counts as an unsaved project. Example: a
        /// path ending in site.db outside any temp folder gives Title "site.db" and ToolTip set to
        /// the full path; a path under a Temp folder gives "Untitled" and leaves ToolTip unchanged.
        /// </summary>
        public void UpdateTitle()
        {
            var path = Globals.DBManager.GetDbPath();
            var file = path.Contains("temp", StringComparison.OrdinalIgnoreCase) ? "Untitled" : Path.GetFileName(path);

            IsTempProject = true;
            if (file != "Untitled")
            {
                ToolTip = path;
                IsTempProject = false;
                Title = Path.GetFileName(file);
            }
            else
            {
                Title = "Untitled";
            }
        }

        public ICommand ImportPdfCommand
        {
            get => GetValue<ICommand>();
            set => SetValue(value);
        }

        /// <summary>
        /// Each chosen file goes through ImportPdfFile in turn; _userResponse is reset first so a
        /// duplicate prompts again. Files already in the project by name are skipped after a
        /// warning. Only the first imported file is selected, which starts its issue load.
        /// </summary>
        public void ImportPdf()
        {
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            try
            {
                if (CheckIsBusy())
                    return;

                if (!CheckLicense())
                    return;

                ofd.AddExtension = true;
                ofd.Filter = "PDF document (.pdf)|*.pdf";
                ofd.Title = "Open Issues File";
                ofd.Multiselect = true;

                if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    _userResponse = AskButtons.Cancel;
                    PdfDocument firstModel = null;

                    IsBusy = true;

                    foreach (var file in ofd.FileNames)
                    {
                        var pdfDocModel = ImportPdfFile(file, true);

                        if (firstModel == null)
                            firstModel = pdfDocModel;
                    }

                    IsBusy = false;

                    if (firstModel != null)
                        SelectedPdf = firstModel;
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Error {ImportPdf}", DebugLog.Release);
            }
            finally
            {
                ofd.Dispose();
            }
        }

        public ICommand RefreshPdfCommand
        {
            get => GetValue<ICommand>();
            set => SetValue(value);
        }

        /// <summary>
        /// Re-imports the selected document from its source path. ImportPdfFile asks Replace,
        /// Refresh or Cancel and stores the answer in _userResponse, which LoadIssues reads once
        /// the new model is selected.
        /// </summary>
        public void RefreshPdf()
        {
            try
            {
                if (IsImporting)
                    return;

                if (SelectedPdf == null)
                    return;

                IssueControlContext.IsBusy = false;

                var sourcePdfPath = SelectedPdf.SourcePath;

                if (!File.Exists(sourcePdfPath))
                {
                    AlertUser("File not Found", "Source File Path doesn't Exist");
                    return;
                }

                _userResponse = AskButtons.Cancel;

                var newModel = ImportPdfFile(sourcePdfPath, false);

                // Cleared before selecting because the SelectedPdf setter ignores changes while
                // IsImporting is set, and ImportPdfFile sets it when replacing an entry in place.
                IsImporting = false;

                if (newModel != null)
                    SelectedPdf = newModel;
            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Error {RefreshPdf}", DebugLog.Release);
            }
        }

        /// <summary>
        /// Copies the source to a uniquely named temp file, checks the database for documents with
        /// the same file name, and creates a PdfDocument that takes the old entry's place in
        /// PdfDocs or is appended. Returns null when the duplicate prompt is declined; from the
        /// file dialog the warning offers only OK, so a duplicate is always declined there.
        /// </summary>
        public PdfDocument ImportPdfFile(string sourcePdfPath, bool usingFileDialog)
        {
            var fileName = Path.GetFileName(sourcePdfPath);
            // The "n" format writes the Guid as 32 digits without hyphens, giving each copy its
            // own file name.
            var pdfPath = Path.Combine(FileUtility.GetTempDirectory("PDF").FullName, Guid.NewGuid().ToString("n") + ".pdf");

            File.Copy(sourcePdfPath, pdfPath, true);

            SwitchesViewModel.Reset();

            var query = new QueryCondition();
            query.Condition.And(nameof(PdfDocument.FileName), fileName);
            var docsInDB = Globals.DBManager.GetModels<PdfDocument>(query).ToList();

            // Only asked while no answer is pending; a dialog import keeps _userResponse at
            // Cancel, so each duplicate warns.
            if (docsInDB.Any() && _userResponse == AskButtons.Cancel)
            {
                if (usingFileDialog)
                {
                    var responseDialog = WarnExistingPDF();
                    if (responseDialog == System.Windows.Forms.MessageBoxButtons.OK)
                        return null;
                }
                else
                {
                    _userResponse = AskRemoveCurrentPDF(AskButtons.Replace | AskButtons.Refresh);
                    if (_userResponse == AskButtons.Cancel)
                        return null;
                }
            }

            // Walks from the end and stops at the first stored document whose source file name,
            // without extension, matches. Replace terminates it and clears its Id; Refresh only
            // disposes of the loaded copy and leaves the stored document in place.
            for (int i = docsInDB.Count() - 1; i >= 0; i--)
            {
                var docInDB = docsInDB.ElementAt(i);
                if (Path.GetFileNameWithoutExtension(docInDB.SourcePath) ==
                    Path.GetFileNameWithoutExtension(sourcePdfPath))
                {
                    if (_userResponse == AskButtons.Replace)
                    {
                        docInDB.Terminate();
                        docsInDB.Remove(docInDB);
                        docInDB.Id = 0;
                    }
                    docInDB?.Dispose();
                    break;
                }
            }

            // Matched by full source path; a match is replaced by inserting the new model after it
            // and then removing the old one, so the entry keeps its position in the list.
            var found = PdfDocs.FirstOrDefault(o => o.SourcePath == sourcePdfPath);
            var idx = found == null ? -1 : PdfDocs.IndexOf(found);

            // Fresh token for the load that follows selection.
            Token = new CancellationTokenSource();

            var pdfDocModel = new PdfDocument();
            if (idx != -1)
            {
                IsImporting = true;
                PdfDocs.Insert(idx + 1, pdfDocModel);
                PdfDocs.RemoveAt(idx);
            }
            else
            {
                PdfDocs.Add(pdfDocModel);
            }

            pdfDocModel.FileName = fileName;
            pdfDocModel.SourcePath = sourcePdfPath;
            pdfDocModel.PdfBinary = null;
            // The document works on the temp copy; SourcePath keeps the original path for later
            // refreshes.
            pdfDocModel.SetPdfDocument(pdfPath);
            pdfDocModel.Save();

            IsBusy = false;
            return pdfDocModel;
        }

        /// <summary>
        /// Loads only FileName, Id, SourcePath and CustomColumnNamesJson for each stored document.
        /// The first one is selected, which loads its issues through the change handler; with none,
        /// a note is shown unless the database path contains "Temp".
        /// </summary>
        public void LoadPDFDocuments()
        {
            var query = new QueryCondition();
            query.Addcolumn<PdfDocument>(nameof(PdfDocument.FileName));
            query.Addcolumn<PdfDocument>(nameof(PdfDocument.Id));
            query.Addcolumn<PdfDocument>(nameof(PdfDocument.SourcePath));
            query.Addcolumn<PdfDocument>(nameof(PdfDocument.CustomColumnNamesJson));

            foreach (var doc in Globals.DBManager.GetModels<PdfDocument>(query))
            {
                doc.ConvertFromDb();
                PdfDocs.Add(doc);
            }

            var firstDoc = PdfDocs.FirstOrDefault();

            if (firstDoc != null)
                SelectedPdf = firstDoc;
            else if (!Globals.DBManager.GetDbPath().Contains("Temp"))
                SetStatusNote("This project has no PDF Document Stored.");
        }

        /// <summary>
        /// Cancel is always offered alongside the requested buttons; asking for Remove switches to
        /// the removal wording, anything else keeps the refresh wording.
        /// </summary>
        private AskButtons AskRemoveCurrentPDF(AskButtons bts)
        {
            var title = "Refresh PDF";
            var msg = "The file with the same name is already in the project.\nRefresh – Imports ONLY new markups and maintains existing edits.\nReplace – Imports ALL markups and replaces existing edits.";
            var messageBoxButtons = AskButtons.Cancel;
            messageBoxButtons |= bts;

            if (bts.HasFlag(AskButtons.Remove))
            {
                title = "Remove PDF";
                msg = "Are you sure you want to remove active PDF and it's markups from the MelbeNix project?";
            }

            return AskUser(title, msg, messageBoxButtons, MessageIcon.Question);
        }

        /// <summary>
        /// Offers only OK; ImportPdfFile treats that answer as declining the import.
        /// </summary>
        private System.Windows.Forms.MessageBoxButtons WarnExistingPDF()
        {
            var title = "Existing PDF";
            var msg = "The PDF file with the same name already exists in the project. Use refresh/reload if you want to import the file again.";
            var messageBoxButtons = System.Windows.Forms.MessageBoxButtons.OK;

            return AskUser(title, msg, messageBoxButtons, MessageIcon.Question);
        }

        /// <summary>
        /// Nothing to reload until a document has created an issue control.
        /// </summary>
        public override Task Reload()
        {
            if (IssueControlContext == null)
                return Task.CompletedTask;
            return IssueControlContext.Reload();
        }

        public string ToolTip
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        /// <summary>
        /// Resets to an empty project: the change handler is detached first so clearing SelectedPdf
        /// starts no load, the token is cancelled, views and documents are cleared and disposed,
        /// and a fresh Token is made last. The handler stays detached; callers that keep working
        /// must attach it again.
        /// </summary>
        public void SoftClear()
        {
            PropertyChanged -= IssueSummaryViewModel_PropertyChanged;

            Token.Cancel();
            IsBusy = false;

            if (IssueControlContext != null)
                IssueControlContext.Clean(null, null);

            Platform_CleanSnapShotView();

            ViewStack.Clear();
            Children.ClearAllItems();

            foreach (var file in PdfDocs)
            {
                file.Dispose();
            }

            SelectedPdf = null;
            PdfDocs.ClearAllItems();
            ImgZoomerControl.ImgSource = null;

            IsTempProject = true;
            Title = "Untitled";
            Token = new CancellationTokenSource();
        }

        /// <summary>
        /// Final teardown: unhooks the viewer, resets state, runs the base clean-up and disposes of
        /// the shared Globals.DBManager.
        /// </summary>
        public override void Clean()
        {
            ImgZoomerControl.ImgZoomer.DoubleClick -= ImgZoomerControl_DoubleClick;
            SoftClear();
            PropertyChanged -= IssueSummaryViewModel_PropertyChanged;
            base.Clean();
            Globals.DBManager.Dispose();
        }

        /// <summary>
        /// Setting the same document, or any document while importing, is ignored. Setting null
        /// disposes of the current document first. Every accepted change reloads Settings, and the
        /// issue load starts from the change notification the handler receives for SelectedPdf.
        /// </summary>
        public PdfDocument SelectedPdf
        {
            get => GetValue<PdfDocument>();
            set
            {
                if (value != null)
                {
                    if (value.Equals(SelectedPdf) || CheckIsBusy())
                        return;
                }
                else
                {
                    SelectedPdf?.Dispose();
                }
                SetValue(value);
                Daldevik.Core.Mvvm.Models.Settings.LoadSettings();
            }
        }

        public PdfViewer ImgZoomerControl { get; set; }

        public ICommand CopySheetTitleCommand
        {
            get => GetValue<ICommand>();
            set => SetValue(value);
        }

        public void CopySheetTitle()
        {
            try
            {
                Platform_CopySheetTitle();
            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Error CopySheetTitle", DebugLog.Release);
            }
        }

        /// <summary>
        /// A new DelegateCommand on every read, always executable.
        /// </summary>
        public ICommand ShowLicenseCommand => new DelegateCommand(ShowLicense, () => true);

        public void ShowLicense()
        {
            try
            {
                Msg.ShowLicenseDialog();
            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Error ShowLicense", DebugLog.Release);
            }
        }

        /// <summary>
        /// Double-click in the viewer zooms to the selected issue, if there is one.
        /// </summary>
        private void ImgZoomerControl_DoubleClick(object sender, EventArgs e)
        {
            try
            {
                if (IssueControlContext != null && IssueControlContext.SelectedModel != null)
                {
                    IssueControlContext.SelectedModel.ZoomToIssue(issueSumView.ImgZoomer.ImgZoomer);
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Undefined Exception", DebugLog.Release);
            }
        }

        /// <summary>
        /// Moves a project to the top of the recent list, just below the header at index 0. An
        /// existing entry is found by path, skipping the header; otherwise a new one is built.
        /// Every copy is removed, with a short delay between removals, before the single insert at
        /// index 1, and the popup is closed.
        /// </summary>
        public async void AddRecentProject(FlProject flProj)
        {
            var prj = ProjectList.Skip(1).FirstOrDefault(o => ((FlProject)o.OriginalModel).ProjectPath.EQ(flProj.ProjectPath));

            if (prj == null)
            {
                prj = new ProjectViewModel();
                prj.IsVisible = true;
                prj.Init(flProj);
            }

            prj.UiView = UiView;
            prj.ParentViewModel = this;
            while (ProjectList.Contains(prj))
            {
                ProjectList.Remove(prj);
                await Task.Delay(2);
            }
            ProjectList.Insert(1, prj);

            OpenProjectListPop = false;
        }
    }
}
