/*
 * Links markups on a PDF issue to Revit. It finds the sheet and viewport under a markup, converts
 * the markup geometry into model space, and then places a family instance or draws walls, floors,
 * cable trays, ducts, conduits, pipes, railings, detail curves or text in that viewport's view.
 * Placement starts in GetPlacementSettings, which resolves the sheet, viewport, view, phase and,
 * for family placements, the symbol. It then hands off to the hosted or unhosted placement path or
 * to a per-category draw helper, and each of these returns a ServiceReport. Model edits run inside
 * RvtCommand.Execute or RunInTransaction. A static transient WPF window, shared by every instance,
 * displays the markups; ShowInTransientWindow creates it and Clean closes it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Exceptions;
using Daldevik.Core.Graphics;
using Daldevik.Core.Mvvm.Models;
using Daldevik.Core.Mvvm.ModelViews;
using Daldevik.Core.Mvvm.Views;
using Daldevik.Rvt.APIUtility;
using Daldevik.Rvt.Core;
using Daldevik.Mvvm.Views;
using Daldevik.Utility;
using Daldevik.Utility.Extensions;
using RvtApiEx;
using RvtApiEx.Extension;
using RvtApiEx.Extention;

namespace Daldevik.Rvt.Core.Revit {
    /// <summary>
    /// All operations read the markup, page and family data of the single IssueModel they are
    /// given. Instances share the static transient window and block list, so Clean on any one
    /// instance resets them for all.
    /// </summary>
    public class RevitManager {

        /// <summary>
        /// Every method dereferences this property. It can be replaced after construction to point
        /// the same manager at another issue.
        /// </summary>
        public IssueModelView IssueModel { get; set; }

        public RevitManager(IssueModelView issueModel) {
            IssueModel = issueModel;
        }

        /// <summary>
        /// The callback runs inside a command without a transaction, and the bitmap leaves it
        /// through the captured local. The result stays null if the callback never runs.
        /// </summary>
        public async Task<Bitmap> CaptureImage() {
            Bitmap result = null;
            await RvtApi.RvtSys.RvtCommand.Execute("Capture View", (update) => {
                result = ViewEx.CaptureImage();
                return;
            }, TransactionKind.WithoutTransaction);

            return result;
        }

        /// <summary>
        /// Can return null when the page has no related sheet, and callers check for that before
        /// using the result.
        /// </summary>
        public ViewSheet GetViewSheet() {
            return IssueModel.IssueData.PageModel.GetRelatedViewSheet();
        }
        /// <summary>
        /// A single static window shared by all managers. ShowInTransientWindow creates or replaces
        /// it, and Clean closes it and sets it to null.
        /// </summary>
        static TransientWPF s_transient { get; set; }

        /// <summary>
        /// Expects s_transient to exist already. ShowMarkups ensures this by calling
        /// ShowInTransientWindow earlier on the same path.
        /// </summary>
        public void UpdateTransientView() {
            s_transient.ViewModel.ResetViewCorners();
            s_transient.ViewModel.UpdateRendering();
        }

        /// <summary>
        /// Makes the issue's sheet the active view and checks that the sheet itself is active
        /// rather than a viewport opened inside it. Returns false when there is no related sheet,
        /// when the sheet UI fails to initialise, or when a viewport is still active.
        /// </summary>
        private bool CheckView() {
            ViewSheet vs = GetViewSheet();
            if (vs != null) {
                if (IssueModel.IssueData.PageModel.InitializeSheetViewUI() == false) return false;
                // The view switch is requested first, and DoEvents lets Revit process it before
                // the active graphical view is read below.
                RvtApi.UiApp.ActiveUIDocument.ActiveView = vs;
                WpfUtil.DoEvents(MainPage.Instance, "Allow some Time to Switch to New Revit View");
                // While a viewport on the sheet is activated, the active graphical view is that
                // viewport's view and not the sheet. That case is rejected only while no
                // SheetViewUI exists yet.
                if ((RvtApi.UiApp.ActiveUIDocument.ActiveGraphicalView is ViewSheet) == false &&
                    IssueModel.IssueData.PageModel.SheetViewUI == null) {
                    IssueModel.ParentViewModel.AlertUser("Active View Port", "View Ports must be Deactivated in order to Proceed");
                    return false;
                }
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// CheckView runs first, so the issue's sheet is active before the title block model is
        /// refreshed. A missing title block model makes the method return false.
        /// </summary>
        public bool CreateIssueMarker() {
            if (!CheckView()) return false;
            if (IssueModel == null) return false;

            var titleBlock = IssueModel.IssueData.PageModel.TitleBlockModel;
            if (titleBlock == null) return false;
            titleBlock.Update();
            return true;
        }

        /// <summary>
        /// The window is rebuilt only when it is missing or has been hidden. A visible window is
        /// kept and simply pointed at this manager's issue.
        /// </summary>
        public void ShowInTransientWindow() {
            if (s_transient == null || s_transient.IsVisible == false) {
                // The old view model is cleaned before its window is replaced, so the hidden
                // window's state is released rather than left alongside the new one.
                s_transient?.ViewModel?.Clean();
                s_transient = new TransientWPF();
            }

            s_transient.ViewModel.IssueModel = IssueModel;
        }

        /// <summary>
        /// Returns the reciprocal of the transient window's DPI scale. For example, a scale of
        /// (1.25, 1.5) gives (0.8, 0.667). When no window exists yet it returns (1, 1).
        /// </summary>
        internal static System.Windows.Point GetDpiScale() {
            if (s_transient != null) {
                System.Windows.Point scale = ImageEx.GetDPIScale(s_transient);
                return new System.Windows.Point(1d / scale.X, 1d / scale.Y);
            }
            return new System.Windows.Point(1d, 1d);
        }

        /// <summary>
        /// Static and shared across instances. In this class it is only cleared, by Clean.
        /// </summary>
        static List<Daldevik.Core.Graphics.Models.SheetBlock> s_cashedBlocks = new List<Daldevik.Core.Graphics.Models.SheetBlock>();

        /// <summary>
        /// Creates a fresh DuplicatedFamily for each event and passes its result back to Revit. A
        /// duplicate-instance warning therefore becomes a rollback, and any other failure
        /// continues.
        /// </summary>
        private void Application_FailuresProcessing(object sender, FailuresProcessingEventArgs e) {
            var fa = e.GetFailuresAccessor();
            DuplicatedFamily dup = new DuplicatedFamily();
            var res = dup.PreprocessFailures(fa);
            e.SetProcessingResult(res);
        }
        /// <summary>
        /// Holds the resolved placement context. Because it is a struct, each helper receives its
        /// own copy of the references.
        /// </summary>
        struct PlacementFamilySettings {
            public ViewSheet ViewSheet { get; internal set; }
            public Viewport ViewPort { get; internal set; }
            public FamilySymbol FamSymbol { get; internal set; }
            public ElementId PhaseId { get; internal set; }
            public View PlanView { get; internal set; }
        }
        /// <summary>
        /// The out value is assigned at the start, so callers always get a struct, but its fields
        /// are null when the report has failed. Only issues of type PdfFamilyPlacement look up a
        /// family symbol; every other type leaves FamSymbol null.
        /// </summary>
        private ServiceReport GetPlacementSettings(out PlacementFamilySettings placementSettings) {
            ServiceReport report = new();
            FamilySymbol famSymbol = null;
            placementSettings = new PlacementFamilySettings();
            if (IssueModel == null) {
                report.Failed(""); return report;
            };
            ViewSheet viewSheet = IssueModel.IssueData.PageModel.GetRelatedViewSheet();
            if (viewSheet == null) {
                report.Failed(""); return report;
            };
            // The viewport is the first one on the sheet whose outline strictly contains the
            // markup centre. The plan view and phase below come from that viewport.
            Viewport viewPort = GetViewPort(IssueModel, viewSheet);
            if (viewPort == null) {
                report.Failed($"Error || Couldn't place FamilyModel. Please Check the family is placed within a Viewport Boundary");
                return report;
            };

            View plan = viewPort.Document.GetElement(viewPort.ViewId) as View;
            // The view's phase is carried along so that created elements can be assigned to the
            // same phase as the view they are drawn in.
            ElementId phaseId = plan.get_Parameter(BuiltInParameter.VIEW_PHASE).AsElementId();
            if (IssueModel.IssueType == IssueTypeEnum.PdfFamilyPlacement) {
                famSymbol = GetFamilySymbol();
                if (famSymbol == null) {
                    report.Failed("Error placing MelbeNix insert || The family "
                        + IssueModel.IssueData.FamilyAndType + " is not found in the project.");
                    return report;
                }

                // For in-place families the report is marked failed but the settings are still
                // filled in. Callers decide what to do by checking IsFailed.
                if (famSymbol.Family.IsInPlace == true) {
                    report.Failed("Unsupported || In place families are not supported.");
                }
            }
            placementSettings = new PlacementFamilySettings() {
                ViewSheet = viewSheet,
                FamSymbol = famSymbol,
                ViewPort = viewPort,
                PhaseId = phaseId,
                PlanView = plan

            };
            return report;
        }
        /// <summary>
        /// Assigns the view's phase to the new element when the element supports phases. It then
        /// rotates the element about a vertical line through the insertion point by the negated
        /// issue angle in radians. For example, 90 becomes -90 degrees, which is -π/2, a clockwise
        /// turn in plan.
        /// </summary>
        private void AlignFamilyInstance(ElementId faminsId, View plan, XYZ insertionPoint) {
            Element fi = RvtApi.Doc.GetElement(faminsId);

            ElementId phaseId = plan.get_Parameter(BuiltInParameter.VIEW_PHASE).AsElementId();
            if (fi.HasPhases()) {
                fi.CreatedPhaseId = phaseId;
            }
            ElementTransformUtils.RotateElement(fi.Document, fi.Id,
                Autodesk.Revit.DB.Line.CreateUnbound(insertionPoint, XYZ.BasisZ),
                (IssueModel.IssueData.RotationAngle * -1).ToRadian());
        }
        /// <summary>
        /// Resolves the settings, opens the family document to read its hosting behaviour, places
        /// the instance by the matching path, posts a status note, and closes the family document
        /// without saving.
        /// </summary>
        public async Task<ServiceReport> PlaceFamily2() {
            var report = GetPlacementSettings(out PlacementFamilySettings placementSettings);
            if (report.IsFailed == true)
                return report;

            // The global flag is set just before EditFamily opens the family document.
            Globals.InternalDocumentOpening = true;
            var doc = RvtApi.Doc.EditFamily(placementSettings.FamSymbol.Family);
            FamilyInstance famins = null;
            // A hosting-behaviour value of zero sends placement to PlaceNonHostFamily. Any other
            // value goes through interactive placement in PlaceHostFamily.
            if (doc.OwnerFamily.get_Parameter(BuiltInParameter.FAMILY_HOSTING_BEHAVIOR).AsInteger() == 0) {
                report = await PlaceNonHostFamily(placementSettings);
            } else {
                report = await PlaceHostFamily(placementSettings);
            }

            famins = report.Model as FamilyInstance;
            if (famins != null) {
                (MainPage.Instance.ViewModel.CurrentView as IssueSummaryView).ViewModel.SetStatusNote("Family created");

                // A family can be created in a category the plan view hides. In that case the
                // status note is replaced so the user knows why nothing appears.
                Autodesk.Revit.DB.Category category = famins?.Category;
                if (category != null && placementSettings.PlanView.GetCategoryHidden(category.Id)) {
                    (MainPage.Instance.ViewModel.CurrentView as IssueSummaryView).ViewModel.SetStatusNote("Family created - But not Visible due to Graphics Settings");
                }

            }

            // The family document is closed with false, meaning no save, after placement whichever
            // path was taken.
            doc.Close(false);

            report.Model = famins;
            return report;
        }

        /// <summary>
        /// Activates the symbol, switches to the plan view zoomed to the markup, and lets the user
        /// place the instance with Revit's placement prompt. It then returns to the sheet that owns
        /// the viewport. No instance is captured here, so report.Model stays null.
        /// </summary>
        private async Task<ServiceReport> PlaceHostFamily(PlacementFamilySettings placementSettings) {
            ServiceReport report = new();

            FamilyInstance famins = null;
            try {

                report = await RvtApi.RvtSys.RvtCommand.Execute("Manual placement", update => {
                    // The symbol is activated and the document regenerated in a short transaction.
                    // That transaction is committed before the view change and the placement
                    // prompt, so the interactive placement runs with no transaction open.
                    using (Transaction t = new Transaction(RvtApi.Doc, "Place family")) {
                        t.Start();
                        placementSettings.FamSymbol.Activate();
                        RvtApi.Doc.Regenerate();
                        t.Commit();

                        RvtApi.UiDoc.RequestViewChange(placementSettings.PlanView);
                        // DoEvents lets the requested view change take effect before
                        // ActiveGraphicalView is zoomed on the next line.
                        System.Windows.Forms.Application.DoEvents();

                        // The markup's sheet-space minimum and maximum zoom points are converted
                        // through the viewport into model coordinates of the plan view.
                        RvtApi.UiDoc.ActiveGraphicalView.Zoom(IssueModel.MinZoomPt.ConvertToModelSpace(placementSettings.ViewPort)
                            , IssueModel.MaxZoomPt.ConvertToModelSpace(placementSettings.ViewPort)
                            , 3);
                        System.Windows.Forms.Application.DoEvents();
                        // Every exception from the prompt is swallowed, including the user
                        // pressing Escape. This guarantees the switch back to the sheet always
                        // happens.
                        try {
                            RvtApi.UiDoc.PromptForFamilyInstancePlacement(placementSettings.FamSymbol);
                        } catch (System.OperationCanceledException) { }
                        catch (Exception) { }

                        // The viewport's OwnerViewId is the sheet it sits on, so the user is
                        // returned to the sheet they started from.
                        RvtApi.UiDoc.RequestViewChange(placementSettings.ViewPort.Document.GetElement(placementSettings.ViewPort.OwnerViewId) as ViewSheet);
                        return;
                    }
                },
                TransactionKind.WithoutTransaction);
            }

            catch (Autodesk.Revit.Exceptions.OperationCanceledException) { }
            catch (Exception e) {
                report.Failed("Error Placing host Family || " + e.Message);
            }
            report.Model = famins;
            return report;
        }

        /// <summary>
        /// Creates the instance at the markup centre on the plan view's level. It then shifts the
        /// instance so its bounding-box centre lies on that point and rotates it to the issue
        /// angle, all in one transaction guarded against duplicate instances.
        /// </summary>
        private async Task<ServiceReport> PlaceNonHostFamily(PlacementFamilySettings placementSettings) {
            ServiceReport report = new();

            var serviceReport = await RvtApi.RvtSys.RvtCommand.Execute("Place Family", tr => {
                XYZ mbxPt = IssueModel.MarkupCenterPoint.ConvertToModelSpace(placementSettings.ViewPort);
                FamilyInstance famins = null;
                // The DuplicatedFamily preprocessor is attached to this command's transaction. A
                // duplicate created by this placement is therefore rolled back on commit and
                // flagged through duplicated.Failed.
                FailureHandlingOptions failure = tr.GetFailureHandlingOptions();
                DuplicatedFamily duplicated = new();
                failure.SetFailuresPreprocessor(duplicated);
                tr.SetFailureHandlingOptions(failure);
                try {

                    // Regeneration and activation come before NewFamilyInstance because an
                    // inactive symbol has to be activated first.
                    RvtApi.Doc.Regenerate();
                    placementSettings.FamSymbol.Activate();

                    famins = RvtApi.Doc.Create.NewFamilyInstance( // FamilyInstance
                         mbxPt,
                         placementSettings.FamSymbol,
                         placementSettings.PlanView.GenLevel,
                         StructuralType.NonStructural
                         );
                    if (famins != null) {
                        // Regenerating first makes the bounding box reflect the new instance's
                        // geometry.
                        famins.Document.Regenerate();
                        BoundingBoxXYZ boundingBox = famins.GetBoundingBox();
                        if (null != boundingBox) {
                            // The family origin may lie away from its geometry, so the instance is
                            // moved by the gap between the target and the box centre. For example,
                            // target (10,5,0) with box (9,4,0)–(13,8,0) gives centre (11,6,0) and
                            // offset (-1,-1,0). The Z difference is applied too.
                            XYZ selectedPtCenter = (boundingBox.Min + boundingBox.Max).Multiply(0.5);
                            XYZ offset = mbxPt - selectedPtCenter;
                            ElementTransformUtils.MoveElement(RvtApi.Doc, famins.Id, offset);
                        }
                        // Rotation happens after the move, so it pivots about the markup centre,
                        // which is now the instance's box centre.
                        RvtApi.Doc.Regenerate();
                        AlignFamilyInstance(famins.Id, placementSettings.PlanView, mbxPt);
                    }
                    tr.Commit();
                    // A duplicate makes commit roll back, so the instance reference is dropped and
                    // the report is marked failed.
                    if (duplicated.Failed) {
                        famins = null;
                        report.Failed("");
                    }
                } catch (Exception e) {
                    // Any error during creation rolls back the whole transaction, leaving no
                    // partial instance behind.
                    tr.RollBack();
                    report.Failed("Error Placing Family || " + e.Message);
                }
                report.Model = famins;
            },
            TransactionKind.WithTransaction);
            // The command's own report only replaces this one when the command itself failed, so
            // the placed instance and a detected duplicate reach the caller.
            if (serviceReport.IsFailed)
                report = serviceReport;
            return report;
        }
        /// <summary>
        /// The family is found by name, and the type within it is matched case-insensitively, for
        /// example "Type A" matches "type a". Any exception, or a missing family or type, gives
        /// null, which GetPlacementSettings reports as not found.
        /// </summary>
        private Autodesk.Revit.DB.FamilySymbol GetFamilySymbol() {
            try {
                string familyname = IssueModel.IssueData.GetFamilyName();

                string type = IssueModel.IssueData.GetSymbolName();
                var fam = RvtApi.Doc.GetFamily(familyname);
                return fam?.GetFamilySymbols().FirstOrDefault(x => x.Name.Equals(type, StringComparison.OrdinalIgnoreCase));
            } catch (Exception) {
            }
            return null;
        }
        /// <summary>
        /// Returns the first viewport, in GetAllViewports order, whose outline strictly contains
        /// the markup centre in X and Y. Points exactly on an edge do not match, and null means no
        /// viewport contains the point. For example, outline (0.1,0.1)–(0.5,0.4) contains the
        /// centre (0.3,0.2).
        /// </summary>
        public static Viewport GetViewPort(IssueModelView issue, ViewSheet viewSheet) {
            Viewport viewPort = null;
            foreach (ElementId portId in viewSheet.GetAllViewports()) {
                Viewport elem = viewSheet.Document.GetElement(portId) as Viewport;
                XYZ min = elem.GetBoxOutline().MinimumPoint;
                XYZ max = elem.GetBoxOutline().MaximumPoint;

                var plan = viewSheet.Document.GetElement(elem.ViewId);
                if (min.X < issue.MarkupCenterPoint.X && min.Y < issue.MarkupCenterPoint.Y &&
                    max.X > issue.MarkupCenterPoint.X && max.Y > issue.MarkupCenterPoint.Y) {
                    viewPort = elem;
                    break;
                }
            }
            return viewPort;
        }

        /// <summary>
        /// Expects to run inside a transaction; DrawElement2 supplies one. When the settings fail,
        /// their report is returned unchanged. Otherwise the draw helper's report replaces it, and
        /// None or an unmatched value leaves it untouched.
        /// </summary>
        public ServiceReport DrawRevitElement2(RevitElement revitElement) {
            ServiceReport report = new();
            report = GetPlacementSettings(out PlacementFamilySettings placementSettings);
            if (report.IsFailed == false) {
                List<List<Curve>> modelSpaceCurves = GetModelSpaceCurves(placementSettings);

                string elementType = IssueModel.IssueData.GetSymbolName();
                // Fields are split on ':'. Ducts read parts 2, 4 and 5; pipes read parts 2 and 4;
                // conduits read part 4. Too few parts causes an exception inside the helper, which
                // is reported as a failure.
                string[] instructions = IssueModel.IssueData.FamilyAndType.Split(new char[] { ':' });
                switch (revitElement) {
                    case RevitElement.None: break;
                    case RevitElement.Walls:
                        report = DrawWall(elementType, modelSpaceCurves, placementSettings);
                        break;
                    case RevitElement.Floors:
                        report = DrawFloor(elementType, modelSpaceCurves, placementSettings);
                        break;
                    case RevitElement.CableTrays:
                        report = DrawCableTray(elementType, modelSpaceCurves, placementSettings);
                        break;
                    case RevitElement.Ducts:
                        report = DrawDucts(elementType, instructions, modelSpaceCurves, placementSettings);
                        break;
                    case RevitElement.Conduits:
                        report = DrawConduits(elementType, instructions, modelSpaceCurves, placementSettings);
                        break;
                    case RevitElement.Pipes:
                        report = DrawPipes(elementType, instructions, modelSpaceCurves, placementSettings);
                        break;
                    case RevitElement.Railing:
                        report = DrawRailing(elementType, modelSpaceCurves, placementSettings);
                        break;
                    case RevitElement.DetailCurves:
                        report = DrawCurves(elementType, modelSpaceCurves, placementSettings);
                        break;
                    case RevitElement.Text:
                        report = DrawText(elementType, placementSettings);
                        break;
                    default: break;
                }
            }
            return report;
        }
        /// <summary>
        /// Converts each markup entity to a model-space curve chain. Consecutive arcs of equal
        /// radius and centre are merged into one arc. It runs from the first arc's start point to
        /// the second arc's end point, and passes through the first arc's end point.
        /// </summary>
        private List<List<Curve>> GetModelSpaceCurves(PlacementFamilySettings placementSettings) {
            var entities = IssueModel.GetPlatformEntities();
            List<List<Curve>> platformCurves = new();
            foreach (var entity in entities) {
                List<Curve> modelSpaceCurves = new();
                foreach (var curve in entity) {
                    Curve curveMp = curve.ToModelSpaceCurve(placementSettings.ViewPort);
                    // Radii must match exactly, while centres only need to be almost equal.
                    if (curveMp is Arc && modelSpaceCurves.LastOrDefault() is Arc arc2) {
                        Arc arc1 = curveMp as Arc;
                        Arc arc = modelSpaceCurves.Last() as Arc;
                        if (arc1.Radius == arc.Radius && arc1.Center.IsAlmostEqualTo(arc.Center)) {
                            modelSpaceCurves.Remove(arc);
                            curveMp = Arc.Create(arc.GetEndPoint(0), arc1.GetEndPoint(1), arc.GetEndPoint(1));
                        }
                    }
                    modelSpaceCurves.Add(curveMp);
                }
                platformCurves.Add(modelSpaceCurves);
            }
            if (PDFLibWrapper.GetSubtype(IssueModel.IssueData.AnnotationNET) != PDFSubType.FreeText) {
                PDFLibWrapper.GetIT(IssueModel.IssueData.AnnotationNET);
            }
            return platformCurves;
        }
        /// <summary>
        /// Passes every curve chain to PlaceFloor in a single call, on the view's level and phase.
        /// </summary>
        private ServiceReport DrawFloor(string elementType, List<List<Curve>> modelSpaceCurves
                , PlacementFamilySettings placementSettings) {
            ServiceReport report = new();
            try {
                new RevitDraw().PlaceFloor(elementType, modelSpaceCurves, placementSettings.PlanView.GenLevel, placementSettings.PhaseId);
            } catch (Exception e) {
                report.Failed("Error Creating Floor || " + e.Message);
            }
            return report;
        }

        /// <summary>
        /// Each curve becomes its own wall. The wall type is matched by exact, case-sensitive name,
        /// and First throws when none matches; the catch below turns that into a failed report.
        /// </summary>
        private ServiceReport DrawWall(string elementType, List<List<Curve>> modelSpaceCurves
                , PlacementFamilySettings placementSettings) {
            ServiceReport report = new();
            try {
                var wallType = new FilteredElementCollector(RvtApi.Doc).WhereElementIsElementType().OfClass(typeof(WallType))
                    .First(o => o.Name == elementType) as WallType;
                foreach (var curveSets in modelSpaceCurves) {
                    foreach (var curve in curveSets)
                        new RevitDraw().PlaceWall(elementType, curve, placementSettings.PlanView.GenLevel.Id, placementSettings.PhaseId, wallType.Kind);
                }
            } catch (Exception e) {
                report.Failed("Error Creating Wall || " + e.Message);
            };
            return report;
        }
        /// <summary>
        /// Places one cable tray per curve. A failure on any curve stops the rest and fails the
        /// report, but trays already placed stay in the open transaction.
        /// </summary>
        private ServiceReport DrawCableTray(string elementType, List<List<Curve>> modelSpaceCurves
                , PlacementFamilySettings placementSettings) {
            ServiceReport report = new();
            try {
                foreach (var curveSets in modelSpaceCurves) {
                    foreach (var curve in curveSets)
                        new RevitDraw().PlaceCableTray(elementType, curve, placementSettings.PlanView.GenLevel.Id, placementSettings.PhaseId);
                }
            } catch (Exception e) {
                report.Failed("Error Creating Cable Tray || " + e.Message);
            }
            return report;
        }
        /// <summary>
        /// Connectors chain the segments: each PlaceDuct receives the previous segment's connector.
        /// The connector resets to null at every new chain, so separate markup entities are never
        /// joined.
        /// </summary>
        private ServiceReport DrawDucts(string elementType, string[] instructions, List<List<Curve>> modelSpaceCurves
                , PlacementFamilySettings placementSettings) {
            ServiceReport report = new();
            try {
                foreach (var curveSets in modelSpaceCurves) {
                    Connector conn = null;
                    foreach (var curve in curveSets) {
                        conn = new RevitDraw().PlaceDuct(elementType, curve, placementSettings.PhaseId, instructions[2], conn,
                        instructions[4].StripUnits().ToDouble(), instructions[5].StripUnits().ToDouble());
                    }
                }
            } catch (Exception e) {
                report.Failed("Error Creating Cable Tray || " + e.Message);
            }
            return report;
        }

        /// <summary>
        /// Like DrawDucts, segments within one chain are linked through the returned connector.
        /// Only part 4 of the instructions is read, with its units stripped before the number is
        /// parsed.
        /// </summary>
        private ServiceReport DrawConduits(string elementType, string[] instructions, List<List<Curve>> modelSpaceCurves
                , PlacementFamilySettings placementSettings) {
            ServiceReport report = new();

            try {
                foreach (var curveSets in modelSpaceCurves) {
                    Connector conn = null;
                    foreach (var curve in curveSets) {
                        conn = new RevitDraw().PlaceConduit(elementType, curve, placementSettings.PhaseId, conn,
                        instructions[4].StripUnits().ToDouble());
                    }
                }
            } catch (Exception e) {
                report.Failed("Error Creating Cable Tray || " + e.Message);
            }
            return report;
        }
        /// <summary>
        /// Segments within a chain are joined through the returned connector. Part 2 and part 4,
        /// the latter with units stripped, are passed to PlacePipe.
        /// </summary>
        private ServiceReport DrawPipes(string elementType, string[] instructions, List<List<Curve>> modelSpaceCurves
                , PlacementFamilySettings placementSettings) {
            ServiceReport report = new();
            try {
                foreach (var curveSets in modelSpaceCurves) {
                    Connector conn = null;
                    foreach (var curve in curveSets) {
                        conn = new RevitDraw().PlacePipe(elementType, curve, placementSettings.PhaseId, instructions[2], conn,
                                        instructions[4].StripUnits().ToDouble());
                    }
                }
            } catch (Exception e) {
                report.Failed("Error Creating Cable Tray || " + e.Message);
            }
            return report;
        }
        /// <summary>
        /// Line styles are collected once, then the named style is looked up for each curve. When
        /// it is missing, the user is alerted once per curve, that curve is skipped, and the report
        /// still succeeds.
        /// </summary>
        private ServiceReport DrawCurves(string elementType, List<List<Curve>> modelSpaceCurves
                , PlacementFamilySettings placementSettings) {
            ServiceReport report = new();
            try {
                var linestyles = new FilteredElementCollector(RvtApi.Doc).OfClass(typeof(GraphicsStyle)).ToList();
                foreach (var curveSets in modelSpaceCurves) {
                    foreach (var curve in curveSets) {
                        var ls = linestyles.FirstOrDefault(o => o.Name.EQ(elementType));
                        if (null == ls) {
                            IssueModel.ParentViewModel.AlertUser("Error", $"Line Style [ {elementType} ] couldn't be found");
                            continue;
                        } else {
                            // The curve is drawn into the plan view, and the document is
                            // regenerated before the new element is read back as a DetailCurve to
                            // receive the line style.
                            var element = curve.Draw(placementSettings.PlanView);
                            RvtApi.Doc.Regenerate();
                            (RvtApi.Doc.GetElement(element) as DetailCurve).LineStyle = ls;
                        }
                    }
                }
            } catch (Exception e) {
                report.Failed("Error Creating Cable Tray || " + e.Message);
            }
            return report;
        }
        /// <summary>
        /// Creates one text note from the issue's subject. A missing text type alerts the user and
        /// leaves the report successful.
        /// </summary>
        private ServiceReport DrawText(string elementType, PlacementFamilySettings placementSettings) {
            ServiceReport report = new();
            try {
                var ttype = new FilteredElementCollector(RvtApi.Doc)
                    .OfClass(typeof(TextNoteType)).FirstOrDefault(o => o.Name.EQ(elementType)) as TextNoteType;
                if (null == ttype) {
                    IssueModel.ParentViewModel.AlertUser("Error", $"Text Type {elementType} couldn't be found");
                } else {
                    // The width is the markup's X extent, and the anchor is MinZoomPt raised by
                    // the markup's height. For example, min (2,3) and max (6,5) give width 4 and
                    // anchor (2,5), which is then converted into model space through the viewport.
                    XYZ p = IssueModel.MaxZoomPt - IssueModel.MinZoomPt;
                    double width = p.X;
                    var bottomRight = IssueModel.MinZoomPt.Add(new XYZ(0, p.Y, 0));
                    TextNote.Create(RvtApi.Doc, placementSettings.PlanView.Id, bottomRight.ConvertToModelSpace(placementSettings.ViewPort), width, IssueModel.DisplaySubject,  ttype.Id);
                }

            } catch (Exception e) {
                report.Failed("Error Creating Cable Tray || " + e.Message);
            }
            return report;
        }
        /// <summary>
        /// Each curve chain becomes one railing, so a multi-segment markup produces a single
        /// continuous railing rather than one railing per segment.
        /// </summary>
        private ServiceReport DrawRailing(string elementType, List<List<Curve>> modelSpaceCurves
                , PlacementFamilySettings placementSettings) {
            ServiceReport report = new();
            try {
                foreach (var curveSets in modelSpaceCurves) {
                    new RevitDraw().PlaceRailing(elementType, curveSets, placementSettings.PlanView.GenLevel.Id, placementSettings.PhaseId);
                }
            } catch (Exception e) {
                report.Failed("Error Creating Railing || " + e.Message);
            }
            return report;
        }


        /// <summary>
        /// A synchronous path that finds the viewport directly, builds the curve chains and draws
        /// the requested category in one RunInTransaction. It needs a viewport under the markup
        /// whose view is a geometry view; otherwise it alerts the user and returns false.
        /// </summary>
        public bool DrawRevitElement(RevitElement revitElement) {
            Viewport viewPort = GetViewPort(IssueModel, GetViewSheet());
            View plan = viewPort?.Document.GetElement(viewPort.ViewId) as View;
            ElementId phaseId;
            if (viewPort != null && plan.IsGeometryView()) {
                phaseId = plan.get_Parameter(BuiltInParameter.VIEW_PHASE).AsElementId();
                // Everything below runs in one transaction, so model edits from all categories are
                // committed or abandoned together.
                RvtApi.RvtSys.RunInTransaction("draw", t => {
                    var page = IssueModel.IssueData.PageModel;
                    var platformEntities = IssueModel.GetPlatformEntities();
                    var platformCurves = new List<List<Curve>>();
                    foreach (var entity in platformEntities) {
                        List<Curve> modelSpaceCurves = new();
                        foreach (var curve in entity) {
                            Curve curveMp = curve.ToModelSpaceCurve(viewPort);
                            // Merges arcs the same way GetModelSpaceCurves does: exact radius and
                            // near-equal centre.
                            if (curveMp is Arc && modelSpaceCurves.LastOrDefault() is Arc arc2) {
                                Arc arc1 = curveMp as Arc;
                                Arc arc = modelSpaceCurves.Last() as Arc;
                                if (arc1.Radius == arc.Radius && arc1.Center.IsAlmostEqualTo(arc.Center)) {
                                    modelSpaceCurves.Remove(arc);
                                    curveMp = Arc.Create(arc.GetEndPoint(0), arc1.GetEndPoint(1), arc.GetEndPoint(1));
                                }
                            }
                            modelSpaceCurves.Add(curveMp);
                        }

                        platformCurves.Add(modelSpaceCurves);
                    }
                    // Free-text annotations and free-text callouts can proceed with no curves. Any
                    // other annotation returns false from the transaction callback when no curves
                    // were produced.
                    var pdfSubtype = PDFLibWrapper.GetSubtype(IssueModel.IssueData.AnnotationNET);
                    if (pdfSubtype != PDFSubType.FreeText && PDFLibWrapper.GetIT(IssueModel.IssueData.AnnotationNET) != IT.FreeTextCallout) {
                        if (platformCurves.Any() == false) return false;
                    }

                    string elementType = IssueModel.IssueData.GetSymbolName();
                    string[] instructions = IssueModel.IssueData.FamilyAndType.Split(new char[] { ':' });
                    // Same dispatch as DrawRevitElement2. With no default branch, None and
                    // unlisted values draw nothing, and failures are not caught here.
                    switch (revitElement) {
                        case RevitElement.Floors:
                            new RevitDraw().PlaceFloor(elementType, platformCurves, plan.GenLevel, phaseId);
                            break;
                        case RevitElement.Walls:
                            var wallType = new FilteredElementCollector(RvtApi.Doc).WhereElementIsElementType().OfClass(typeof(WallType)).First(o => o.Name == elementType) as WallType;
                            foreach (var curveSets in platformCurves) {

                                foreach (var curve in curveSets)
                                    new RevitDraw().PlaceWall(elementType, curve, plan.GenLevel.Id, phaseId, wallType.Kind);
                            }

                            break;
                        case RevitElement.CableTrays:
                            foreach (var curveSets in platformCurves) {

                                foreach (var curve in curveSets)
                                    new RevitDraw().PlaceCableTray(elementType, curve, plan.GenLevel.Id, phaseId);
                            }
                            break;
                        case RevitElement.Ducts:
                            foreach (var curveSets in platformCurves) {
                                Connector conn = null;
                                foreach (var curve in curveSets) {
                                    conn = new RevitDraw().PlaceDuct(elementType, curve, phaseId, instructions[2], conn,
                                        instructions[4].StripUnits().ToDouble(), instructions[5].StripUnits().ToDouble());
                                }
                            }
                            break;
                        case RevitElement.Conduits:
                            foreach (var curveSets in platformCurves) {
                                Connector conn = null;
                                foreach (var curve in curveSets) {
                                    conn = new RevitDraw().PlaceConduit(elementType, curve, phaseId, conn,
                                        instructions[4].StripUnits().ToDouble());
                                }
                            }
                            break;
                        case RevitElement.Pipes:
                            foreach (var curveSets in platformCurves) {
                                Connector conn = null;
                                foreach (var curve in curveSets) {
                                    conn = new RevitDraw().PlacePipe(elementType, curve, phaseId, instructions[2], conn,
                                        instructions[4].StripUnits().ToDouble());
                                }
                            }
                            break;
                        case RevitElement.Railing:
                            foreach (var curveSets in platformCurves) {
                                new RevitDraw().PlaceRailing(elementType, curveSets, plan.GenLevel.Id, phaseId);
                            }
                            break;
                        case RevitElement.DetailCurves:
                            var linestyles = new FilteredElementCollector(RvtApi.Doc).OfClass(typeof(GraphicsStyle)).ToList();
                            foreach (var curveSets in platformCurves) {
                                foreach (var curve in curveSets) {
                                    var ls = linestyles.FirstOrDefault(o => o.Name.EQ(elementType));
                                    if (null == ls) {
                                        IssueModel.ParentViewModel.AlertUser("Error", $"Line Style [ {elementType} ] couldn't be found");
                                        continue;
                                    } else {
                                        var element = curve.Draw(plan);
                                        RvtApi.Doc.Regenerate();
                                        (RvtApi.Doc.GetElement(element) as DetailCurve).LineStyle = ls;
                                    }
                                }
                            }
                            break;
                        case RevitElement.Text:
                            var ttype =
                                new FilteredElementCollector(RvtApi.Doc)
                                    .OfClass(typeof(TextNoteType))
                                    .FirstOrDefault(o => o.Name.EQ(elementType)) as TextNoteType;
                            if (null == ttype) {
                                IssueModel.ParentViewModel.AlertUser("Error", $"Text Type {elementType} couldn't be found");
                            } else {
                                XYZ p = IssueModel.MaxZoomPt - IssueModel.MinZoomPt;
                                double width = p.X;
                                var bottomRight = IssueModel.MinZoomPt.Add(new XYZ(0, p.Y, 0));
                                TextNote.Create(RvtApi.Doc, plan.Id, bottomRight.ConvertToModelSpace(viewPort), width, IssueModel.DisplaySubject,  ttype.Id);
                            }

                            break;

                    }

                    RvtApi.RvtSys.RefreshWindow();
                    return true;
                });

                // True once a viewport and geometry view were found and the transaction callback
                // has run. It does not reflect the callback's own result.
                return true;
            } else {
                IssueModel.ParentViewModel.AlertUser("Error", $"Check the Markups is within a view port boundary");
                return false;
            }
        }

        /// <summary>
        /// Makes the sheet active, shows the transient window, and works out a margin around the
        /// markup. It then either zooms to the markup plus that margin or only refreshes the
        /// transient view.
        /// </summary>
        public void ShowMarkups(bool withZoom = true) {

            if (CreateIssueMarker()) {
                ShowInTransientWindow();
                PdfPage page = IssueModel.IssueData.PageModel;
                var titleBlock = page.TitleBlockModel;
                // Worked example: a 1200×840 title block gives minimum margins of 100×70. A 40×20
                // markup scaled by 1.5 gives 60×30, so the maximum is 100×70. Neither side exceeds
                // the block, and subtracting the 40×20 extent leaves a 60×50 margin.
                double w = titleBlock.Bbx.Width();
                double h = titleBlock.Bbx.Height();
                int divider = 12;
                var dw = w / divider;
                var dh = h / divider;
                var ds = (IssueModel.MaxZoomPt - IssueModel.MinZoomPt).Multiply(1.5);
                ds = new XYZ(Math.Max(dw, ds.X), Math.Max(dh, ds.Y), 0);
                var wr = w - ds.X;
                var hr = h - ds.Y;
                // When the padded size is larger than the title block, the overshoot is negative
                // and is added back, which caps the padded size at the block size.
                if (wr < 0) {
                    ds = new XYZ(ds.X + wr, ds.Y, 0);
                }
                if (hr < 0) {
                    ds = new XYZ(ds.X, ds.Y + hr, 0);
                }
                ds = ds.Subtract(IssueModel.MaxZoomPt - IssueModel.MinZoomPt);


                if (withZoom) {

                    // When a view other than the sheet is active, the padded rectangle is
                    // converted into model space and zoomed there. On a sheet, the sheet is zoomed
                    // with the larger margin component.
                    if (RvtApi.UiDoc.ActiveGraphicalView is ViewSheet == false) {
                        XYZ mn = IssueModel.MinZoomPt.Subtract(ds).ConvertToModelSpace();
                        XYZ mx = IssueModel.MaxZoomPt.Add(ds).ConvertToModelSpace();
                        RvtApi.UiDoc.ActiveGraphicalView.GetUiView().ZoomAndCenterRectangle(mn, mx);
                    } else {
                        page.GetRelatedViewSheet().Zoom(IssueModel.MinZoomPt, IssueModel.MaxZoomPt, Math.Max(ds.X, ds.Y));
                    }
                } else {
                    // Without zoom, only the window's corners and rendering are refreshed.
                    UpdateTransientView();
                }

            }
        }

        /// <summary>
        /// Returns the first enum value, in Enum.GetValues order (by underlying value), whose
        /// description contains the name case-insensitively. When nothing matches, it returns the
        /// enum's default value.
        /// </summary>
        public RevitElement GetRevitElement(string catName) {
            return Enum.GetValues(typeof(RevitElement)).Cast<RevitElement>().FirstOrDefault(o => o.GetDescription().Contains(catName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The category comes from the family-name part of the issue data. Drawing only happens
        /// when the page has a related sheet; otherwise the report stays successful and nothing is
        /// drawn.
        /// </summary>
        public async Task<ServiceReport> DrawElement2() {
            ServiceReport report = new();
            string rcatName = IssueModel.IssueData.GetFamilyName();
            RevitElement revitElement = GetRevitElement(rcatName);
            if (revitElement == RevitElement.None) {
                report.Failed("Error Revit element || Revit element Couldn't be identified.");
            } else {
                if (IssueModel.IssueData.PageModel.GetRelatedViewSheet() != null) {
                    // The inner report leaves the callback through the captured local. A failed
                    // command report replaces it below.
                    var serviceReport = await RvtApi.RvtSys.RvtCommand.Execute("Draw MelbenixInsert", update => {
                        report = DrawRevitElement2(revitElement);
                        return;

                    },
                    TransactionKind.WithTransaction);
                    if (serviceReport.IsFailed)
                        report = serviceReport;
                }
            }
            return report;
        }

        /// <summary>
        /// Clears the shared block list and closes the shared window, so the next
        /// ShowInTransientWindow builds a new one.
        /// </summary>
        internal void Clean() {

            s_cashedBlocks?.Clear();
            if (null != s_transient) {
                s_transient.Hide();
                // Close goes through the window's Dispatcher so it runs on the thread that owns
                // the window. The field is then set to null so later null checks see no window.
                s_transient.Dispatcher.Invoke(() => s_transient.Close());
                s_transient = null;
            }
        }
        /// <summary>
        /// Returns the active sheet's number and name, or an empty string when the active view is
        /// not a sheet.
        /// </summary>
        internal string GetCurrentViewName() {
            if (RvtApi.UiDoc.ActiveGraphicalView is ViewSheet vs) {
                return vs.SheetNumberName();
            }
            return string.Empty;
        }
        /// <summary>
        /// A single selected sheet, for example one picked in the project browser, takes priority.
        /// Otherwise the active sheet view is used, and an empty string is returned when neither
        /// exists or no document is open.
        /// </summary>
        internal string CopyCurrentViewSheetName() {
            if (RvtApi.Doc == null) return string.Empty;
            var selIds = RvtApi.UiDoc.Selection.GetElementIds();
            ViewSheet vs = null;
            if (selIds.Count == 1) {
                vs = (RvtApi.Doc.GetElement(selIds.First()) as ViewSheet);
            }
            vs ??= RvtApi.UiDoc.ActiveGraphicalView as ViewSheet;
            if (vs == null) return string.Empty;
            return vs.SheetNumberName();
        }
        /// <summary>
        /// Its Failed flag records whether a duplicate-instance failure was met, so the caller can
        /// tell after commit that the placement was rolled back.
        /// </summary>
        public class DuplicatedFamily :  IFailuresPreprocessor {
            public bool Failed { get; set; }
            /// <summary>
            /// Acts only on the first duplicate-instance message. It posts a status note, deletes
            /// that warning, sets Failed and requests a rollback; any other set of messages
            /// continues unchanged.
            /// </summary>
            public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor) {
                IList<FailureMessageAccessor> fma = failuresAccessor.GetFailureMessages();
                foreach (var failure in fma) {
                    if (failure.GetFailureDefinitionId()
                        == BuiltInFailures.OverlapFailures.DuplicateInstances) {
                        (MainPage.Instance.ViewModel.CurrentView as IssueSummaryView).ViewModel.SetStatusNote("Family is already created");
                        failuresAccessor.DeleteWarning(failure);
                        Failed = true;
                        return FailureProcessingResult.ProceedWithRollBack;
                    }
                }
                return FailureProcessingResult.Continue;
            }
        }
    }
}
