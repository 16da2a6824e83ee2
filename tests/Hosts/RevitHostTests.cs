using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Daldevik.Core.Mvvm.Models;
using Daldevik.Rvt.APIUtility;
using Daldevik.Rvt.Core.Revit;
using RvtApiEx;
using RvtApiEx.Extension;
using Xunit;

namespace Daldevik.Tests.Hosts
{
    /// <summary>
    /// Revit jobs on the Revit stand-in, as far as their code loads under Mono (RevitManager itself
    /// holds a WPF-typed field, so its callers are followed through what it calls: RevitDraw,
    /// RvtModlessCommand, PdfPage's sheet lookup and the "number - name" of a sheet).
    /// </summary>
    public class RevitHostTests
    {
        readonly Document _doc;
        readonly Level _level;
        readonly Phase _phase;

        public RevitHostTests()
        {
            Globals.PlatformType = Platform.REVIT;
            var ui = new UIApplication(new Autodesk.Revit.ApplicationServices.Application("2024"));
            RvtApi.UiApp = ui;
            _doc = ui.OpenAndActivateDocument(Guid.NewGuid() + ".rvt").Document;
            _level = _doc.Add(new Level { Name = "Level 1", Elevation = 0 });
            _phase = _doc.Add(new Phase { Name = "New Construction" });
            _doc.Add(new WallType { Name = "Generic - 200mm", Kind = WallKind.Curtain });
            _doc.Add(new WallType { Name = "Generic - 200mm" });
            _doc.Add(new FloorType { Name = "Generic 150mm" });
            _doc.Add(new DuctType { Name = "Rectangular Duct" });
            _doc.Add(new MechanicalSystemType { Name = "Supply Air" });
        }

        static Line L(double x0, double y0, double x1, double y1) => Line.CreateBound(new XYZ(x0, y0, 0), new XYZ(x1, y1, 0));

        [Fact]
        public void Draw_PlacesWallOfTheKindAndFloorInThePhase()
        {
            var draw = new RevitDraw();
            draw.PlaceWall("generic - 200MM", L(0, 0, 10, 0), _level.Id, _phase.Id, WallKind.Basic);
            // Three sides of a square: the floor boundary is closed by the code.
            draw.PlaceFloor("Generic 150mm", new List<List<Curve>> { new List<Curve> { L(0, 0, 10, 0), L(10, 0, 10, 10), L(10, 10, 0, 10) } }, _level, _phase.Id);

            var wall = new FilteredElementCollector(_doc).OfClass(typeof(Wall)).Cast<Wall>().Single();
            Assert.Equal(WallKind.Basic, wall.WallType.Kind);
            Assert.Equal(_phase.Id, wall.CreatedPhaseId);
            var floor = new FilteredElementCollector(_doc).OfClass(typeof(Floor)).Cast<Floor>().Single();
            Assert.Equal(_phase.Id, floor.CreatedPhaseId);
            Assert.False(_doc.IsModifiable);
        }

        [Fact]
        public void Draw_ChainsDuctRuns_AndTheNextRunStartsFromTheFreeEnd()
        {
            var draw = new RevitDraw();
            // Offset and size in the document's unit (mm).
            var end = draw.PlaceDuct("Rectangular Duct", L(0, 0, 10, 0), null, "Supply Air", null, 3048, 304.8);
            draw.PlaceDuct("Rectangular Duct", L(10, 0, 10, 5), null, "Supply Air", end, 3048, 0);

            var ducts = new FilteredElementCollector(_doc).OfClass(typeof(Duct)).Cast<Duct>().ToList();
            Assert.Equal(2, ducts.Count);
            Assert.Equal(10, ducts[0].ConnectorManager.Lookup(0).Origin.Z, 6);
            Assert.Equal(1, ducts[0].Width, 6);
            Assert.Same(ducts[0].MEPSystem, ducts[1].MEPSystem);
            Assert.Contains(end, ducts[1].ConnectorManager.Lookup(0).AllRefs);
            Assert.True(new XYZ(10, 5, 10).IsAlmostEqualTo(ducts[1].ConnectorManager.Lookup(1).Origin));

            // The joined end is skipped: a run drawn from near it starts at the free end.
            Assert.Same(ducts[0].ConnectorManager.Lookup(0), ducts[0].GetMepCurveConnector(new XYZ(9, 0, 10)));
        }

        [Fact]
        public void Draw_MissingTypeThrowsAndAddsNothing()
        {
            var ex = Assert.Throws<InvalidOperationException>(() =>
                new RevitDraw().PlaceWall("Brick 300", L(0, 0, 10, 0), _level.Id, null, WallKind.Basic));
            Assert.Equal("The type [ Brick 300 ] couldn't be found.", ex.Message);
            Assert.Throws<InvalidOperationException>(() =>
                new RevitDraw().PlaceDuct("Rectangular Duct", L(0, 0, 10, 0), null, "Return Air", null, 0, 0));
            Assert.Empty(new FilteredElementCollector(_doc).OfClass(typeof(MEPCurve)));
        }

        [Fact]
        public void ModlessCommand_RunsOnIdling_CommitsTheBody_RollsBackOnException()
        {
            var ui = RvtApi.UiApp;
            RvtApi.UcApp = new UIControlledApplication(ui);
            RvtApi.RvtSys.Setup_ExternalEventHandler();
            var ok = RvtApi.RvtSys.RvtCommand.Execute("Draw", t => new RevitDraw().PlaceWall("Generic - 200mm", L(0, 0, 10, 0), _level.Id, null, WallKind.Basic),
                TransactionKind.WithTransaction);
            var failed = RvtApi.RvtSys.RvtCommand.Execute("Draw", t =>
            {
                new RevitDraw().PlaceWall("Generic - 200mm", L(0, 5, 10, 5), _level.Id, null, WallKind.Basic);
                throw new InvalidOperationException("boom");
            }, TransactionKind.WithTransaction);
            Assert.False(ok.IsCompleted || failed.IsCompleted);
            Assert.Empty(new FilteredElementCollector(_doc).OfClass(typeof(Wall)));

            ui.RaiseIdling();
            Assert.False(ok.Result.IsFailed);
            Assert.Equal("Draw || boom", failed.Result.ErrorMessage);
            Assert.Single(new FilteredElementCollector(_doc).OfClass(typeof(Wall)));
            Assert.False(_doc.IsModifiable);

            RvtApi.UiApp = null;
            var noDoc = RvtApi.RvtSys.RvtCommand.Execute("Draw", t => { }, TransactionKind.WithTransaction);
            ui.RaiseIdling();
            Assert.Equal("Draw || No active document.", noDoc.Result.ErrorMessage);
        }

        /// <summary>A title block on a new sheet; its family draws the given rectangles on its own sheet.</summary>
        FamilyInstance TitleBlock(params (double x0, double y0, double x1, double y1)[] frames)
        {
            var family = _doc.Add(new Family { Name = "A1 Title", FamilyCategory = Category.GetCategory(_doc, BuiltInCategory.OST_TitleBlocks) });
            var symbol = _doc.Add(new FamilySymbol(family) { Name = "A1" });
            var famDoc = _doc.EditFamily(family);
            using (var t = new Transaction(famDoc, "Frame"))
            {
                t.Start();
                var famSheet = ViewSheet.Create(famDoc, ElementId.InvalidElementId);
                foreach (var (x0, y0, x1, y1) in frames)
                    foreach (var line in new[] { L(x0, y0, x1, y0), L(x1, y0, x1, y1), L(x1, y1, x0, y1), L(x0, y1, x0, y0) })
                        famDoc.Create.NewDetailCurve(famSheet, line);
                t.Commit();
            }
            famDoc.Close(false);
            using (var t = new Transaction(_doc, "Sheet"))
            {
                t.Start();
                ViewSheet.Create(_doc, symbol.Id);
                t.Commit();
            }
            return new FilteredElementCollector(_doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Single();
        }

        [Fact]
        public void TitleBlock_SkippingTheOuterBorder_MeasuresTheInnerFrame()
        {
            var titleBlock = TitleBlock((0, 0, 10, 5), (1, 1, 9, 4));
            Daldevik.Core.Mvvm.Models.Settings.Instance = new Daldevik.Core.Mvvm.Models.Settings { SkipOuterBorder = true };

            var block = new Daldevik.Core.Graphics.Models.SheetBlock(titleBlock);
            Assert.True(new XYZ(1, 1, 0).IsAlmostEqualTo(block.Bbx.Min) && new XYZ(9, 4, 0).IsAlmostEqualTo(block.Bbx.Max));
        }

        [Fact]
        public void TitleBlock_Measuring_ClosesTheFamilyDocument()
        {
            var titleBlock = TitleBlock((0, 0, 10, 5));
            Daldevik.Core.Mvvm.Models.Settings.Instance = new Daldevik.Core.Mvvm.Models.Settings();

            new Daldevik.Core.Graphics.Models.SheetBlock(titleBlock);
            Assert.DoesNotContain(_doc.Application.Documents, d => d.IsFamilyDocument);
        }

        [Fact]
        public void TitleBlock_SheetLinePastTheLeftSide_WidensOnlyThatSide()
        {
            var titleBlock = TitleBlock((0, 0, 10, 5));
            using (var t = new Transaction(_doc, "Line"))
            {
                t.Start();
                _doc.Create.NewDetailCurve((ViewSheet)_doc.GetElement(titleBlock.OwnerViewId), L(-2, 1, 5, 1));
                t.Commit();
            }
            Daldevik.Core.Mvvm.Models.Settings.Instance = new Daldevik.Core.Mvvm.Models.Settings();

            var block = new Daldevik.Core.Graphics.Models.SheetBlock(titleBlock);
            Assert.True(new XYZ(-2, 0, 0).IsAlmostEqualTo(block.Bbx.Min) && new XYZ(10, 5, 0).IsAlmostEqualTo(block.Bbx.Max));
        }

        [Fact]
        public void Render_AfterAPageThatFailedToRender_RendersTheNextPage()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            var pdf = new PdfSharp.Pdf.PdfDocument();
            pdf.AddPage();
            pdf.Save(path);
            var document = new PdfDocument();
            try
            {
                document.SetPdfDocument(path);
                Daldevik.Core.Mvvm.Models.Settings.Instance = new Daldevik.Core.Mvvm.Models.Settings();
                // A page of a document whose PDF is not loaded cannot be parsed.
                Assert.ThrowsAny<Exception>(() => new PdfPage { DocumentModel = new PdfDocument() }.Render(true));

                var page = new PdfPage { DocumentModel = document };
                page.Render(true);
                Assert.True(File.Exists(page.ImgPath));
                File.Delete(page.ImgPath);
            }
            finally
            {
                document.Dispose();
                File.Delete(path);
            }
        }

        ViewSheet Sheet(string number, string name)
        {
            using (var t = new Transaction(_doc, "Sheet"))
            {
                t.Start();
                var sheet = ViewSheet.Create(_doc, ElementId.InvalidElementId);
                sheet.SheetNumber = number;
                sheet.Name = name;
                t.Commit();
                return sheet;
            }
        }

        [Fact]
        public void PageFindsItsSheetByNumberAndName()
        {
            var sheet = Sheet("A101", "Ground Floor");
            var page = new PdfPage { Name = "A101 - Ground Floor" };

            Assert.Same(sheet, page.GetRelatedViewSheet());
            Assert.Equal("A101 - Ground Floor", sheet.SheetNumberName());
            Assert.Equal(("A101", "Ground Floor"), (page.SheetNumber, page.SheetName));
        }

        [Fact]
        public void SheetLookup_FallsBackToTheNumber_AndMarksMissingSheets()
        {
            Sheet("A101", "Ground Floor");
            var renamed = Sheet("A102", "First Floor");

            var page = new PdfPage { Name = "A102 - Level 1" };
            Assert.True(page.Platform_CheckSheetAvailability());
            Assert.Equal(renamed.Id, page.ViewId);

            var missing = new PdfPage { Name = "B200 - Roof" };
            Assert.False(missing.Platform_CheckSheetAvailability());
            Assert.True(missing.IsMissingSheet);
            Assert.Null(missing.Title);
        }
    }
}
