using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Daldevik.Core.Graphics;
using Daldevik.Core.Mvvm.Models;
using Daldevik.Database;
using Daldevik.Utility;
using Xunit;
using Sharp = PdfSharp.Pdf;

namespace Daldevik.Tests.Core
{
    /// <summary>
    /// A PDF written with PDFsharp, imported into a temp project. PDFLibWrapper.Load and ParseStatus cannot load
    /// under Mono (they name ProgressBarModelView, StatusesViewModel and WPF Colors), so the markups are parsed
    /// through PdfDocument.CreateIssueModel, which reaches the same ParseAnnotationDic.
    /// </summary>
    public class PdfImportTests : IDisposable
    {
        private readonly string _pdf = WritePdf();
        private readonly TempProject _project = new TempProject();
        private readonly PdfDocument _doc = new PdfDocument { FileName = "plans.pdf" };

        public PdfImportTests()
        {
            Settings.Instance = new Settings();
            _doc.SourcePath = _pdf;
            _doc.SetPdfDocument(_pdf);
        }

        public void Dispose()
        {
            _doc.Dispose();
            _project.Dispose();
            File.Delete(_pdf);
        }

        /// <summary>Two pages; page 0 holds three markups (the last one multiplied), page 1 one without /NM, and the catalog names the two review columns.</summary>
        private static string WritePdf()
        {
            var pdf = new Sharp.PdfDocument();
            var page = pdf.AddPage();
            pdf.AddPage().Elements["/Annots"] = new Sharp.PdfArray(pdf, Annot(pdf, null, "/Contents", Str("No name")));
            pdf.Internals.Catalog.Elements["/BSIAnnotColumns"] = new Sharp.PdfArray(pdf, Dict(pdf, "/Name", Str("Family : Type")), Dict(pdf, "/Name", Str("Assignee")));
            var layer = Dict(pdf, "/Type", new Sharp.PdfName("/OCG"), "/Name", Str("Layer 1"));
            pdf.Internals.AddObject(layer);
            page.Elements["/Annots"] = new Sharp.PdfArray(pdf,
                Annot(pdf, "A1", "/Subj", Str("Cloud"), "/Contents", Str("Fix wall"), "/M", Str("D:20240102030405"), "/OC", layer.Reference, "/BSIColumnData", new Sharp.PdfArray(pdf, Str("Door : 900"), Str("Bob"))),
                Annot(pdf, "B1", "/Subj", Str("Cloud"), "/BSIColumnData", new Sharp.PdfArray(pdf, Str("Basic Wall: Generic"), Str(""))),
                Annot(pdf, "C1", "/Contents", Str("Note"), "/BM", new Sharp.PdfName("/Multiply"), "/CA", new Sharp.PdfReal(0.5)));
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            pdf.Save(path);
            return path;
        }

        private static Sharp.PdfDictionary Dict(Sharp.PdfDocument pdf, params object[] kv)
        {
            var d = new Sharp.PdfDictionary(pdf);
            for (var i = 0; i < kv.Length; i += 2)
            {
                d.Elements[(string)kv[i]] = (Sharp.PdfItem)kv[i + 1];
            }
            return d;
        }

        private static Sharp.PdfItem Annot(Sharp.PdfDocument pdf, string id, params object[] kv)
        {
            var rect = new Sharp.PdfArray(pdf, new Sharp.PdfReal(100), new Sharp.PdfReal(100), new Sharp.PdfReal(200), new Sharp.PdfReal(150));
            var a = Dict(pdf, new object[] { "/Type", new Sharp.PdfName("/Annot"), "/Subtype", new Sharp.PdfName("/Square"), "/NM", Str(id), "/Rect", rect }.Concat(kv).ToArray());
            if (id == null)
            {
                a.Elements.Remove("/NM");
            }
            pdf.Internals.AddObject(a);
            return a.Reference;
        }

        private static Sharp.PdfString Str(string s) => new Sharp.PdfString(s);

        private static StatusModel Status(StatusEnum state, int month)
        {
            var s = StatusModel.UpgradeFromEnum(state);
            s.StateDate = new DateTime(2024, month, 1);
            return s;
        }

        [Fact]
        public void ImportedPdfIsStoredWithItsIssuesAndReadBack()
        {
            Globals.PlatformType = Platform.SA;
            _doc.Save();
            var page = new PdfPage { DocumentModel = _doc, Number = 0 };
            var issue = _doc.CreateIssueModel(page, page.PdfNetPage.getAnnotation(0), false);
            issue.CustomStatus = StatusModel.UpgradeFromEnum(StatusEnum.Completed);
            issue.Save();
            _doc.Update();

            // Found again by the duplicate check of ImportPdfFile, then opened as LoadPDFDocuments opens it.
            var query = new SQLManager.QueryCondition();
            query.Condition.And(nameof(PdfDocument.FileName), "PLANS.PDF");
            var stored = Globals.DBManager.GetModels<PdfDocument>(query).Single();
            stored.ConvertFromDb();
            var copy = stored.PDFDocumentPath;
            try
            {
                Assert.Equal(2, stored.Document.pageCount());
                Assert.Equal(_doc.CustomColumnNames, stored.CustomColumnNames);
                var storedPage = stored.GetChildren<PdfPage>().Single();
                var storedIssue = storedPage.GetChildren<Issue>().Single();
                Assert.Equal(("A1", "Fix wall", "Bob", "Completed"), (storedIssue.AnnotID, storedIssue.Contents, storedIssue.CustomColumnData["Assignee"], storedIssue.CustomStatus.Level));
                Assert.Same(storedPage, storedIssue.PageModel);
            }
            finally
            {
                stored.Dispose();
                File.Delete(copy);
            }
        }

        [Fact]
        public void MarkupsGiveNumbersColumnsAndTheIssueTypeOfTheHost()
        {
            Globals.PlatformType = Platform.REVIT;
            Settings.Instance.FamilyandType = "Family : Type";
            var page = new PdfPage { DocumentModel = _doc, Number = 0 };
            var issues = Enumerable.Range(0, 3).Select(i => _doc.CreateIssueModel(page, page.PdfNetPage.getAnnotation(i), false)).ToList();

            Assert.Equal(new[] { 1, 2, 3 }, issues.Select(o => o.IssueNumber));
            Assert.Equal((IssueTypeEnum.PdfFamilyPlacement, IssueTypeEnum.Draw, IssueTypeEnum.PdfAnnotation), (issues[0].IssueType, issues[1].IssueType, issues[2].IssueType));
            var a1 = issues[0];
            Assert.Equal(("A1", "Cloud", "Layer 1", new DateTime(2024, 1, 2, 3, 4, 5), "Door : 900", "Bob"), (a1.AnnotID, a1.Subject, a1.Layer, a1.Date, a1.FamilyAndType, a1.Assignee));
            var columns = new Dictionary<string, string> { ["MelbeNix Insert"] = "", ["Family : Type"] = "Door : 900", ["Assignee"] = "Bob", ["Subject"] = "Cloud", ["Comment"] = "Fix wall", ["Layer"] = "Layer 1" };
            Assert.Equal(columns, a1.CustomColumnData);
            Assert.Equal(columns.Keys, _doc.CustomColumnNames);

            Globals.PlatformType = Platform.ACAD;
            Assert.Equal(IssueTypeEnum.PdfAnnotation, a1.GetIssueType());
        }

        [Fact]
        public void MarkupWithoutNmIsFoundAgainByItsAnnotID()
        {
            var page = new PdfPage { DocumentModel = _doc, Number = 1 };
            var issue = _doc.CreateIssueModel(page, page.PdfNetPage.getAnnotation(0), false);

            // As LoadIssues and Issue.PrepareForRender find it again.
            Assert.Same(page.PdfNetPage.getAnnotation(0), page.GetAnnotation(issue.AnnotID));
        }

        [Fact]
        public void BlendModeIsReadFromItsOwnKey()
        {
            var page = new PdfPage { DocumentModel = _doc, Number = 0 };
            var annot = page.PdfNetPage.getAnnotation(2);
            var issue = _doc.CreateIssueModel(page, annot, false);

            Assert.Equal((BlendingMode.Multiply, BlendingMode.Multiply), (issue.BlendingMode, annot.BlendingModel()));
        }

        [Fact]
        public void EachDocumentGetsItsOwnPageAlsoAfterAnotherIsDisposed()
        {
            var pdf = new Sharp.PdfDocument();
            pdf.AddPage().Width = PdfSharp.Drawing.XUnit.FromPoint(1224);
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            pdf.Save(path);
            var other = new PdfDocument();
            other.SetPdfDocument(path);
            var mine = new PdfPage { DocumentModel = _doc, Number = 0 };
            var theirs = new PdfPage { DocumentModel = other, Number = 0 };
            var width = mine.PdfNetPage.width();

            // Revision comparison: the old and the new document both show their first page.
            Assert.Equal(1224, theirs.PdfNetPage.width());
            other.Dispose();
            Assert.Equal(width, mine.PdfNetPage.width());

            // A page the PDF no longer has (a revision with fewer pages) gives no page.
            Assert.Null(new PdfPage { DocumentModel = _doc, Number = 99 }.PdfNetPage);
            File.Delete(path);
        }

        [Fact]
        public void PresetAndAllFilesKeepTheirOwnExtension()
        {
            var files = new[] { FileExtension.others, FileExtension.pst }.Select(o => Path.GetExtension(FileUtility.GetTempFile(Folders.others, o)));
            Assert.Equal(new[] { ".others", ".pst" }, files);
        }

        [Fact]
        public void ReimportMovesSnapshotsAndKeepsTheNewerStatus()
        {
            var db = Globals.DBManager;
            var old = new List<Issue> { new Issue { AnnotID = "A1", CustomStatus = Status(StatusEnum.Completed, 3) }, new Issue { AnnotID = "B1", CustomStatus = Status(StatusEnum.Accepted, 1) } };
            var imported = new List<Issue> { new Issue { AnnotID = "A1", CustomStatus = Status(StatusEnum.Open, 2) }, new Issue { AnnotID = "B1", CustomStatus = Status(StatusEnum.Rejected, 2) } };
            old.Concat(imported).ToList().ForEach(o => db.Insert(o));
            var snap = new SnapShot { Name = "View", Code = "S1", Comment = "kept" };
            snap.Save();
            old[0].AddChild(snap);

            // The two private merge steps of PdfDocument.ImportAnnotations(update), whose caller needs view models.
            foreach (var step in new[] { "UpdateComments", "UpdateStatuses" })
            {
                typeof(PdfDocument).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_doc, new object[] { imported, old });
            }

            Assert.Equal("kept", imported[0].GetChildren<SnapShot>().Single().Comment);
            Assert.Empty(old[0].GetChildren<SnapShot>());
            Assert.Equal(new[] { "Completed", "Rejected" }, imported.Select(o => o.CustomStatus.Level));
        }
    }
}
