/*
 * Keeps one PDF as a database model, holding its bytes, path, custom column names and an open
 * PDFDocumentNET, and turns the PDF's annotations into PdfPage and Issue rows. ConvertToDb reads
 * the file bytes into PdfBinary, Save writes the row and then drops them, and ConvertFromDb writes
 * the stored bytes to a temp file and reopens it. Import runs either page by page through
 * CreatePageModel and CreateIssueModel, or as one batch from PDFLibWrapper.Load. A batch is
 * inserted and linked to page ids, and on update it is merged with the issues of an older document
 * with the same file name, which is then terminated. GetPage keeps at most one page open and
 * reuses it while the same index is asked for.
 */
namespace Daldevik.Core.Mvvm.Models
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Collections.Generic;
    using System.Collections.Concurrent;

    using Daldevik.Core.Graphics;
    using Daldevik.Core.Mvvm.ViewModels;
    using static Daldevik.Database.SQLManager;
    using Daldevik.Database.SQLite;
    using SQLite;
    using Daldevik.Database.Attribs;
    using Daldevik.Database.Abstracts;
    using Daldevik.Utility;
    using Daldevik.Utility.Extensions;
    using Daldevik.Utility.Mvvm;
    using Daldevik.Utility.Mvvm.ModelViews;
    using Daldevik.Utility.Mvvm.ViewModels;

    using Newtonsoft.Json;
    using PDFLib;

    /// <summary>
    /// this PdfDocument represents a single pdf file that supposed to contain a single plan book.
    /// when loading a pdf file, a new PdfDocument object will be created and loaded.
    /// there could be certain situation during revision comparisons, where 2 pdf files could be loaded.
    /// old PdfDocument and new PdfDocument will be created to represent the files loaded.
    /// </summary>
    [SQLTable]
    public class PdfDocument : AbsCore, IDisposable
    {
        /// <summary>
        /// Running counter behind Issue.IssueNumber; CreateIssueModel pre-increments it, so the
        /// first issue made on this instance gets 1 and numbering carries on across pages and
        /// calls.
        /// </summary>
        private int IssueCount;
        public long FKey_Settings { get; set; }
        
        /// <summary>
        /// JSON form of CustomColumnNames, written by ConvertToDb and read back by ConvertFromDb.
        /// </summary>
        public string CustomColumnNamesJson { get; set; }

        //path of the pdf
        public string PDFDocumentPath { get; set; }

        //binary of the document
        public byte[] PdfBinary { get; set; }

        /// <summary>
        /// [Ignore] keeps this list out of the table, so it reaches the database only through
        /// CustomColumnNamesJson; it stays an empty list when that JSON is null or empty.
        /// </summary>
        [Ignore] public List<string> CustomColumnNames { get; set; } = new List<string>();

        /// <summary>
        /// Equality is by PDFDocumentPath text alone, whatever the Id or content; null or any other
        /// type is never equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as PdfDocument;
            if (other == null)
                return false;
            return other.PDFDocumentPath == PDFDocumentPath;
        }
        /// <summary>
        /// document object of the pdf.
        /// </summary>
        [Ignore]
        public PDFDocumentNET Document { get; set; }

        /// <summary>
        /// Pdf Images cached
        /// key: page number, value: image
        /// </summary>
        public Dictionary<int, string> Images = new Dictionary<int, string>();
        /// <summary>
        /// With update, ImportAnnotations uses this name to find the older stored document that the
        /// import replaces.
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// When this file exists, ConvertToDb stores its bytes instead of the bytes at
        /// PDFDocumentPath.
        /// </summary>
        public string SourcePath { get; set; }

        /// <summary>
        /// Opens the PDF at pdfPath into a new Document and forgets the cached page, so GetPage
        /// loads from the new document instead of handing back a page of the old one.
        /// </summary>
        public void SetPdfDocument(string pdfPath)
        {
            this.PDFDocumentPath = pdfPath;
            this.Document = new PDFDocumentNET();
            this.Document.loadDocument(pdfPath);
            _currentLoadedPage = null;
        }

        public override void ConvertFromDb()
        {
            this.Document?.Dispose();

            // The bytes are fetched again by Id because Save nulls PdfBinary after writing, so
            // this instance may no longer hold them.
            var binary = DBManager.GetModel<PdfDocument>(Id).PdfBinary;
            Document = new PDFDocumentNET();
            var path = FileUtility.GetTempFile(Folders.PDF, FileExtension.pdf);
            File.WriteAllBytes(path, binary);
            SetPdfDocument(path); //for autocad we need to use real path since the local path can not be opened in autocad

            if (!string.IsNullOrEmpty(CustomColumnNamesJson))
            {
                CustomColumnNames = JsonConvert.DeserializeObject<List<string>>(CustomColumnNamesJson);
            }
        }

        /// <summary>
        /// Serializes CustomColumnNames, then loads PdfBinary from SourcePath when that file
        /// exists, else from PDFDocumentPath; File.ReadAllBytes throws when that second path cannot
        /// be read.
        /// </summary>
        public override void ConvertToDb()
        {
            base.ConvertToDb();

            this.CustomColumnNamesJson = JsonConvert.SerializeObject(this.CustomColumnNames);

            if (File.Exists(SourcePath))
            {
                PdfBinary = File.ReadAllBytes(this.SourcePath);
                return;
            }
            
            PdfBinary = File.ReadAllBytes(PDFDocumentPath);
        }

        public override ValidationResult Save()
        {
            // The base result is returned unchanged, and PdfBinary is cleared whether or not it
            // reports success.
            var a = base.Save();

            //save to db then null the binaries to free up the team collaboration.
            this.PdfBinary = null;
            return a;
        }

        /// <summary>
        /// Sets the first progress bar to a custom count of one step per page, then runs the batch
        /// ImportAnnotations; update decides whether an older document with the same FileName is
        /// merged and replaced.
        /// </summary>
        public void GenerateIssueModels(ViewModel viewModel, IssueControlViewModel vmControlIssue, bool update)
        {
            var progress = viewModel.ProgressModels[0];
            progress.Mode = ProgressBarModelView.CountMode.Customized;
            var pageCount = Document.pageCount();
            progress.Title = "Importing Markups";
            progress.Maximum = pageCount;
            this.ImportAnnotations(vmControlIssue, update);
        }
        

        /// <summary>
        /// Page-by-page import over as many indexes as the first progress model's Maximum. Each
        /// page with annotations gets a saved PdfPage, each valid annotation an Issue, and that
        /// page's new issues are inserted. An exception alerts the user and is logged, and the
        /// finally block still adds view models for every issue collected so far.
        /// </summary>
        public void GenerateIssueModels(ViewModel viewModel, IssueControlViewModel vmControlIssue)
        {
            var progressModel = viewModel.ProgressModels[0];
            var vmParentIssue = vmControlIssue.ParentViewModel;
            List<Issue> issues = new List<Issue>();

            int issueAnnotcount = 0;

            try
            {
                bool bRendered = false;

                for (int i = 0; i < progressModel.Maximum; i++)
                {
                    if (viewModel.Token.IsCancellationRequested)
                        break;
                    
                    progressModel.UpdateProgress(i + 1, "Importing...");
                    // With update true an existing PdfPage row with the same Number is reused; a
                    // null return means the page has no annotations and is skipped.
                    var pageModel = CreatePageModel(i, true);
                    if (pageModel != null)
                    {
                        pageModel.FKey_PdfDocument = this.Id;
                        pageModel.Save();
                        int annotcount = pageModel.PdfNetPage.annotationCount();
                        for (int j = 0; j < annotcount; j++)
                        {
                            // This break only ends the current page's annotations; those gathered
                            // are still inserted, and the outer loop then checks viewModel.Token.
                            if (vmControlIssue.Token.IsCancellationRequested)
                                break;

                            PDFAnnotationNET annot = pageModel.PdfNetPage.getAnnotation(j);
                            if (!PDFLibWrapper.IsValid(annot))
                                continue;

                            Issue model = this.CreateIssueModel(pageModel, annot, true);
                            issues.Add(model);
                        }

                        // The issues list grows across pages and is never cleared, so only the
                        // issues added for this page, past the issueAnnotcount already inserted,
                        // are inserted.
                        DBManager.sq.InsertAll(issues.Skip(issueAnnotcount));
                        issueAnnotcount = issues.Count;
                        // On the SA platform only the first page with annotations is rendered and
                        // shown, tracked by bRendered.
                        if (Globals.PlatformType == Platform.SA)
                            if (!bRendered)
                            {
                                bRendered = true;
                                pageModel.Render(true);
                                vmControlIssue.SetCurrentPdfPage(pageModel);
                            }
                    }
                }
            }
            catch(Exception e)
            {
                viewModel.AlertUser("Error Importing File", "Error Occurred during Importing Markups");
                Log.LogException(e, Severity.Critical, "Error Importing File, Error Occurred during Importing Markups");
                Globals.Break();
            }
            finally
            {
                var IssueViewModels = issues.ToViewModel(vmControlIssue);
                foreach (var issueVM in IssueViewModels)
                    vmControlIssue.Children.Add(issueVM);
            }
        }

        /// <summary>
        /// Pages from PDFLibWrapper.Load are inserted first so they get ids. Each issue then takes
        /// its page's id and model, and the pages are updated with this document's Id. Issues are
        /// inserted, merged with the old document's issues on update, converted and updated, and
        /// the old document is terminated afterwards.
        /// </summary>
        private void ImportAnnotations(IssueControlViewModel vmControlIssue, bool update)
        {
            PdfDocument oldDocument = null;
            if (update)
            {
                // The first stored document with the same FileName counts as the previous
                // revision; with none, no merge or termination happens.
                oldDocument = Globals.DBManager.GetModels<PdfDocument>().FirstOrDefault(o => o.FileName == this.FileName);
            }

            var progressMode = vmControlIssue.ParentViewModel.ProgressModels[0];

            var batch = PDFLibWrapper.Load(this, progressMode);
            progressMode.ShowProgress = false;

            // An empty result ends the import before any row is written or any view model added.
            if (!batch.Any())
                return;

            // Issues take the page Id, which exists only after this insert; FKey_PdfDocument is
            // set afterwards and stored by the UpdateAll below.
            DBManager.sq.InsertAll(batch.Keys);

            foreach (var pageModelKey in batch.Keys)
            {
                pageModelKey.FKey_PdfDocument = Id;

                batch[pageModelKey].ForEach(o =>
                {
                    o.FKey_PdfPage = pageModelKey.Id;
                    o.PageModel = pageModelKey;
                });
            }

            DBManager.sq.UpdateAll(batch.Keys);

            List<Issue> issues = batch.Values.SelectMany(o => o).ToList();
            // Issues are inserted before the merge so each has its own Id, which UpdateComments
            // gives to the carried-over snapshots.
            DBManager.sq.InsertAll(issues);

            if (update && oldDocument != null)
            {
                var vmOldIssues = oldDocument.GetChildren<PdfPage>().SelectMany(o => o.GetChildren<Issue>()).ToList();
                UpdateComments(issues, vmOldIssues);
                UpdateStatuses(issues, vmOldIssues);
            }

            // Runs after UpdateStatuses so the update writes each issue as it stands after the
            // merge.
            issues.ForEach(o=>o.ConvertToDb());
            DBManager.sq.UpdateAll(issues);

            if (oldDocument != null)
            {
                // The old document, its pages and page rows are removed only after its snapshots
                // were moved, since UpdateComments reaches them through the old issues.
                oldDocument.Terminate();
            }


            vmControlIssue.FilterModels();
            // ColView is refreshed through the dispatcher of Children, so the refresh runs on that
            // collection's thread even when the import runs elsewhere.
            vmControlIssue.Children.Dispatcher.Invoke(new Action(() =>
            {
                vmControlIssue.ColView.Refresh();
            }));

            if (Globals.PlatformType == Platform.SA)
            {
                // batch holds at least one page here, so First finds one to render and show.
                var pageModel = batch.Keys.First();
                pageModel.Render(true);
                vmControlIssue.SetCurrentPdfPage(pageModel);
            }

            var IssueViewModels = issues.ToViewModel(vmControlIssue);
            foreach (var issueVM in IssueViewModels)
                vmControlIssue.Children.Add(issueVM);
        }

        /// <summary>
        /// Carries SnapShot rows over: for each imported issue whose AnnotID matches an old issue,
        /// that old issue's snapshots are re-pointed to the new issue's Id, so they outlive the old
        /// document. When several old issues share an AnnotID, only the first is used.
        /// </summary>
        private void UpdateComments(List<Issue> importedIssues, List<Issue> existingIssues)
        {
            foreach (var issue in importedIssues)
            {
                var vmIssue = existingIssues.FirstOrDefault(o => o.AnnotID == issue.AnnotID);
                if (vmIssue != null)
                {
                    var snapshots = vmIssue.GetChildren<SnapShot>();
                    snapshots.ForEach(o => o.FKey_Issue = issue.Id);
                    DBManager.sq.UpdateAll(snapshots);
                }
            }
        }

        private void UpdateStatuses(IEnumerable<Issue> importedIssues, List<Issue> existingIssues)
        {
            //keep old status if new status is older than the old status(by date)
            foreach (var issue in importedIssues)
            {
                var vmIssue = existingIssues.FirstOrDefault(o => o.AnnotID == issue.AnnotID);
                // Matching is by AnnotID against the first old issue found; an equal StateDate
                // keeps the imported status, and only a strictly later old date brings the whole
                // old CustomStatus object over.
                if (vmIssue != null && vmIssue.CustomStatus.StateDate > issue.CustomStatus.StateDate)
                {
                    issue.CustomStatus = vmIssue.CustomStatus;
                }
            }
        }


        /// <summary>
        /// Batch import without merging. Here pages get this document's Id before their insert, and
        /// issues are converted before theirs. issues is a lazy SelectMany, so ForEach, InsertAll
        /// and ToViewModel each walk the batch lists again over the same Issue objects.
        /// </summary>
        private void ImportAnnotations(IssueControlViewModel vmControlIssue)
        {
            var progressModel = vmControlIssue.ParentViewModel.ProgressModels[0];
            var batch = PDFLibWrapper.Load(this, progressModel);
            progressModel.ShowProgress = false;
            if (!batch.Any())
                return;
            batch.Keys.ForEach(o => o.FKey_PdfDocument = Id);
            DBManager.sq.InsertAll(batch.Keys);

            if (Globals.PlatformType == Platform.SA)
            {
                var pageModel = batch.Keys.First();
                pageModel.Render(true);
                vmControlIssue.SetCurrentPdfPage(pageModel);
            }

            foreach (var pageModelKey in batch.Keys)
            {
                batch[pageModelKey].ForEach(o =>
                {
                    o.FKey_PdfPage = pageModelKey.Id;
                    o.PageModel = pageModelKey;
                });
            }
            var issues = batch.Values.SelectMany(o => o);
            issues.ForEach(o => o.ConvertToDb());
            DBManager.sq.InsertAll(issues);
            vmControlIssue.FilterModels();
            vmControlIssue.Children.Dispatcher.Invoke(new Action(() =>
            {
                vmControlIssue.ColView.Refresh();
            }));

            var IssueViewModels = issues.ToViewModel(vmControlIssue);
            foreach (var issueVM in IssueViewModels)
                vmControlIssue.Children.Add(issueVM);
        }

        /// <summary>
        /// Passes the current Document, which stays null until SetPdfDocument or ConvertFromDb has
        /// run.
        /// </summary>
        public void LoadCustomStatus()
        {
            StatusesViewModel.Instance.LoadCustomStatus(Document);
        }

        /// <summary>
        /// Each PdfPage child is terminated, then any page rows still carrying this
        /// FKey_PdfDocument are deleted by SQL, and the base Terminate runs last.
        /// </summary>
        public override void Terminate()
        {
            var pages = this.GetChildren<PdfPage>();
            foreach (var page in pages)
                page.Terminate();
            Globals.DBManager.sq.Execute($"Delete from {nameof(PdfPage)} where {nameof(PdfPage.FKey_PdfDocument)} = {Id}");
            base.Terminate();
        }

        /// <summary>
        /// Returns a PdfPage for index i only when its PDF page has annotations. With update the
        /// stored child with that Number is reused, else a new unsaved model is made. GetPage loads
        /// the page and parses the model, and for a page without annotations the loaded page is
        /// released and null is returned.
        /// </summary>
        public PdfPage CreatePageModel(int i, bool update)
        {
            PdfPage pageModel = update ? GetChildren<PdfPage>().FirstOrDefault(o => o.Number == i) : null;
            if(pageModel == null)
                pageModel = new PdfPage();
            pageModel.DocumentModel = this;
            pageModel.Number = i;
            var pdfPage = GetPage(pageModel);

            if (pdfPage.annotationCount() == 0)
            {
                ResetPage();
                return null;
            }

            return pageModel;
        }

        /// <summary>
        /// Builds the Issue for one annotation. With update it looks up and restores the stored
        /// Issue with this AnnotID on this page, else it makes a new one. Either way the annotation
        /// dictionary, page link, AnnotID and a fresh IssueNumber are set before ParseIssue runs.
        /// </summary>
        public Issue CreateIssueModel(PdfPage pageModel, PDFAnnotationNET annot, bool update)
        {
            Issue issue = null;
            if (update)
            {
                var qc = new QueryCondition();
                qc.Condition.And(nameof(Issue.AnnotID), annot.id());
                qc.Condition.And(nameof(Issue.FKey_PdfPage), pageModel.Id);
                issue = DBManager.GetModels<Issue>(qc).FirstOrDefault();
                if (issue != null)
                {
                    issue.ConvertFromDb();
                }
            }

            if(issue == null)
            {
                issue = new Issue();
            }
            issue.AnnotDic = annot.getAnnotDictionary();
            issue.PageModel = pageModel;
            issue.FKey_PdfPage = pageModel.Id;
            issue.IssueNumber = ++IssueCount;
            issue.AnnotID = annot.id();
            issue.ParseIssue();
            return issue;
        }

        public void testdispose()
        {

        }

        /// <summary>
        /// Guards against re-entry while Dispose runs; it is reset at the end, so a later call runs
        /// again and finds Document already null.
        /// </summary>
        bool disposing = false;
        public void Dispose()
        {
            if (this.disposing == true)
                return;

            disposing = true;
            // The page is released and forgotten, so it is never used or disposed again.
            ResetPage();
            try
            {
                this.Images.Clear();
                this.Document?.Dispose();
            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Undefined Exception");
            }
            finally
            {
                this.PdfBinary = null;
                // Every disposed document gets the same path text, so Equals treats any two
                // disposed documents as equal.
                this.PDFDocumentPath = "Disposed";
                this.Document = null;
            }
            disposing = false;
        }

        /// <summary>
        /// Disposes and forgets the cached page; with no page loaded it does nothing.
        /// </summary>
        public void ResetPage()
        {
            _currentLoadedPage?.Dispose();
            _currentLoadedPage = null;
        }

        /// <summary>
        /// Each PdfDocument keeps its own loaded page, so two documents loaded side by side never
        /// get or dispose each other's page.
        /// </summary>
        private PDFPageNET _currentLoadedPage;

        /// <summary>
        /// we dont want to load a new page every time. hence storing currently loaded pdfnet page
        /// and reuse it any time possible.
        /// </summary>
        /// <param name="pageModel"></param>
        internal PDFPageNET GetPage(PdfPage pageModel)
        {
            // Without an open Document no page can be loaded, and null is returned.
            if(this.Document != null)
            {
                // Only a page with the same index is reused; any other page is disposed first, so
                // at most one PDFPageNET of this document is open at a time.
                if (_currentLoadedPage != null)
                {
                    if (_currentLoadedPage.pageIndex() == pageModel.Number)
                        return _currentLoadedPage;
                    else
                    {
                        _currentLoadedPage.Dispose();
                        _currentLoadedPage = null;
                    }
                }
                // The page is cached before Parse, so a nested GetPage call for the same Number
                // gets this page back instead of loading again.
                _currentLoadedPage = this.Document.loadPage(pageModel.Number);
                // A page past the end of the PDF (a revision with fewer pages) cannot be loaded;
                // parsing it would come back here for ever.
                if (_currentLoadedPage == null)
                    return null;
                // Width is reset to 0 before Parse on each newly loaded page, never on a reused
                // one.
                pageModel.Width = 0;
                pageModel.Parse();
                return _currentLoadedPage;
            }
            return null;
        }

        /// <summary>
        /// Returns the cached image text for a page number, or an empty string when none is cached;
        /// within this class only Dispose clears the cache.
        /// </summary>
        internal string GetImage(int number)
        {
            if (Images.ContainsKey(number))
                return Images[number];
            return string.Empty;
        }
    }
}
