namespace Daldevik.Core.Mvvm.ViewModels {
    using Acad.Core.ACAD;
    using Acad.Core.AcadCommands.Features.Emulator;
    using ClosedXML.Excel;
    using Daldevik.Core.Mvvm.Models;
    using Daldevik.Core.Mvvm.ModelViews;
    using Daldevik.Core.Mvvm.Views;
    using Daldevik.Core.Mvvm.Views.Component;
    using Daldevik.Database.Models;
    using Daldevik.Database.SQLManager;
    using Daldevik.Utility;
    using Daldevik.Utility.Drawer;
    using Daldevik.Utility.Extensions;
    using Daldevik.Utility.Mvvm;
    using Daldevik.Utility.Mvvm.ModelViews;
    using Daldevik.Utility.Mvvm.ViewModels;
    using Microsoft.VisualStudio.PlatformUI;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Timers;
    using System.Windows;
    using System.Windows.Input;
    using RelayCommand = Microsoft.VisualStudio.PlatformUI.DelegateCommand;
    using Sync = MelbeNix.Sync;

    public class IssueSummaryViewModel : ViewModel {
        /// <summary>
        /// Ask to abort import
        /// </summary>
        public bool AskToAbortImport;
        private AskButtons _userResponse;

        private void Platform_Initialize() {
            SheetLayoutName = "Copy Layout Name";
        }

        public void Platform_CleanSnapShotView() {
        }

        private void Platform_SetupCommands() {
        }

        private void Platform_CopySheetTitle() {
            var adm = new ACADManager();
            var layoutName = adm.CopyCurrentViewSheetName();
            if(!string.IsNullOrEmpty(layoutName)) {
                Clipboard.SetText(layoutName);
                SetStatusNote("View Name copied");
            }
        }

        /// <summary>
        /// Triggers when the UI layout has been updated
        /// </summary>
        internal void Platform_IssueSummeryLoaded() {
            SAVisibility = Visibility.Collapsed;
            var ovw = (IssueSummaryView)UiView;
            ovw.gridparent.ColumnDefinitions [ 0 ].Width = GridLength.Auto;
        }

        /// <summary>
        /// Gets or sets the <see cref="IssueControlViewModel"/> that holds the issues of the selected PDF
        /// </summary>
        public IssueControlViewModel IssueControlContext { get; set; } = null;

        private IssueSummaryView issueSumView => (IssueSummaryView)this.UiView;

        /// <summary>
        /// Gets or sets a value indicating whether a PDF is being loaded
        /// </summary>
        public bool LoadingPDF { get => GetValue<bool>(); set => SetValue(value); }

        /// <summary>
        /// Gets or sets the caption of the copy layout name action
        /// </summary>
        public string SheetLayoutName { get => GetValue<string>(); set => SetValue(value); }

        /// <summary>
        /// Gets/sets FootNote string
        /// </summary>
        public string FootNote { get => GetValue<string>(); set => SetValue(value); }

        /// <summary>
        /// Gets/sets the Status note text
        /// </summary>
        public string StatusNote { get => GetValue<string>(); set => SetValue(value); }

        /// <summary>
        /// Gets or sets the version text
        /// </summary>
        public string Version { get => GetValue<string>(); set => SetValue(value); }

        /// <summary>
        /// Gets or sets the <see cref="SnapShotView"/> that render's
        /// this view-model's content
        /// </summary>
        public SnapShotView SnapShotControl {
            get => GetValue<SnapShotView>();
            set => SetValue(value);
        }

        /// <summary>
        /// Creates the <see cref="SnapShotView"/> that render's a PDF Image.
        /// </summary>
        public void LoadPDFView() {
            SnapShotControl = new SnapShotView();
        }

        #region --------------New Project Integration--------------------
        /// <summary>
        /// Pop flag to show or hide project list
        /// </summary>
        public bool OpenProjectListPop {
            get => GetValue<bool>(); set => SetValue(value);
        }
        /// <summary>
        /// Pop flag for saving project
        /// </summary>
        public bool SaveProjectPop {
            get => GetValue<bool>(); set => SetValue(value);
        }
        /// <summary>
        /// List of projects
        /// </summary>
        public ObservableRangeCollection<ProjectViewModel> ProjectList { get; set; }=new ObservableRangeCollection<ProjectViewModel>();

        private System.Timers.Timer _t = new System.Timers.Timer();
        private Sync.Communicator _comm = new Sync.Communicator();
        #endregion

        /// <summary>
        /// Gets a value indicating whether the current project is temporary
        /// </summary>
        public bool IsTempProject = true;

        /// <summary>
        /// Gets or sets an collection of <see cref="PdfDocument"/> models
        /// </summary>
        public ObservableRangeCollection<PdfDocument> PdfDocs {
            get; set;
        } = new ObservableRangeCollection<PdfDocument>();

        /// <summary>
        /// Initializes a new instance of the IssueSummaryViewModel class
        /// </summary>
        public IssueSummaryViewModel(FrameworkElement uc) : base(uc) {

            _t.Interval=10000;
            ProjectList.Add(new ProjectViewModel() { Title="Recent Projects", IsVisible=false });
            
            // The version text is read from the assembly file on disk at the path FileUtility
            // gives.
            Version="Ver. "+System.Reflection.AssemblyName.GetAssemblyName(FileUtility.GetAssemblyPath()).Version;
            RemovePdfCommand=new RelayCommand(RemovePdf);
            ImportPdfCommand=new RelayCommand(ImportPdf);
            RefreshPdfCommand=new RelayCommand(RefreshPdf);
            CopySheetTitleCommand=new RelayCommand(CopySheetTitle);
            AbortImportCommand=new RelayCommand(AbortImport);
            StartSyncAppCommand=new RelayCommand(StartSyncApp);
            UpdateStatusCommand = new RelayCommand(UpdateStatus);
            SyncMarkupsCommand = new RelayCommand(SyncMarkups);
            ExportSpreadsheetCommand = new RelayCommand(ExportSpreadsheet);
            ShowActiveCommand = new RelayCommand(ShowActive);
            HighlightActiveCommand = new RelayCommand(HighlightActive);
            Platform_SetupCommands();
        }

        /// <summary>
        /// Initializes a new instance of the IssueSummaryViewModel class
        /// </summary>
        public IssueSummaryViewModel() : this(null) {
        }

        public ICommand StartSyncAppCommand { get => GetValue<ICommand>(nameof(StartSyncApp)); set => SetValue(value, nameof(StartSyncApp)); }

        public void StartSyncApp()
        {
            // The assembly resolver is attached only while the sync app messages are sent and is
            // removed afterwards.
            AppDomain.CurrentDomain.AssemblyResolve += WpfUtil.ResolveAssembly;
            Sync.Models.ResponseModel response = new Sync.Models.ResponseModel();
            // The app is asked to open only when a ping gets a valid response.
            _comm.SendMsg(System.Net.Http.HttpMethod.Get,"/ping/{clientid}", String.Empty, String.Empty, Sync.SyncSettings.GetProductName(), out response);
            if (response.Valid)
            {
                _comm.SendMsg(System.Net.Http.HttpMethod.Post, "/app/open/{clientid}", String.Empty, String.Empty, Sync.SyncSettings.GetProductName(), out response);
            }
            
            AppDomain.CurrentDomain.AssemblyResolve -= WpfUtil.ResolveAssembly;
        }

        public ICommand UpdateStatusCommand { get => GetValue<ICommand>(nameof(UpdateStatus)); set => SetValue(value, nameof(UpdateStatus)); }

        public void UpdateStatus()
        {
            try
            {
                Sync.Models.ResponseModel response = new Sync.Models.ResponseModel();
                _comm.SendMsg(System.Net.Http.HttpMethod.Post, "/markup/read/{clientid}", String.Empty, String.Empty, Sync.SyncSettings.GetProductName(), out response);
                if (response.Valid)
                {
                    SelectedPdf.LoadCustomStatus();

                    foreach (Sync.Models.MarkupModel m in response.Markups)
                    {
                        if(this.IssueControlContext!=null)
                        {
                            // A markup from the sync app is matched to the first issue whose
                            // AnnotID begins its name, so a name may carry a suffix after the ID.
                            var item = IssueControlContext.Children.FirstOrDefault(o => m.Name.StartsWith(((Issue)o.OriginalModel).AnnotID)) as IssueModelView;
                            if (item != null)
                            {
                                if (!string.IsNullOrEmpty(m.StatusLevel))
                                {
                                    // The status is looked up by group key and level across every
                                    // status group; a copy is stored so editing the date does not
                                    // change the shared definition.
                                    var status = StatusesViewModel.Instance.StatusesModels.SelectMany(o=>o.Statuses).FirstOrDefault(o=>o.GroupKey==m.GroupKey && o.Level==m.StatusLevel);
                                    if (status != null)
                                    {
                                        item.Status=status.Clone();
                                        item.Status.StateDate = m.StatusDate;
                                    }
                                    else
                                    {
                                        SetStatusNote("Some statuses missing - PDF document needs to be refreshed.");
                                        // An unknown status skips saving this issue and leaves a
                                        // note that the PDF needs refreshing.
                                        continue;
                                    }

                                }
                                item.Save();
                                SelectedPdf.Save();
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Error UpdateStatusCommand", DebugLog.Release);
            }
        }

        public ICommand SyncMarkupsCommand { get => GetValue<ICommand>(nameof(SyncMarkups)); set => SetValue(value, nameof(SyncMarkups)); }

        public void SyncMarkups()
        {
            try
            {
                if (IssueControlContext == null) return;
                List<IssueModelView> markups= this.IssueControlContext.Children.Cast<IssueModelView>().ToList();
                Sync.Models.ResponseModel response = new Sync.Models.ResponseModel();
                Sync.Models.StatusArgumentModel arg = new Sync.Models.StatusArgumentModel();
                foreach (IssueModelView m in markups)
                {
                    Issue issue = m.IssueData;
                    Sync.Models.MarkupUpdateModel updatemodel = new Sync.Models.MarkupUpdateModel() { MarkupName = issue.AnnotID, Assignee = issue.Assignee, Status = issue.CustomStatus.Name, GroupKey=issue.CustomStatus.GroupKey };
                    arg.MarkupUpdate.Add(updatemodel);
                    issue.Update();
                }

                // All issues are sent in one set-status request; if it fails, the message is shown
                // and markups are read back using the source path.
                _comm.SendMsg(System.Net.Http.HttpMethod.Post, "/markup/setstatus/{clientid}", String.Empty, arg.ToJson(), Sync.SyncSettings.GetProductName(), out response);
                if(!response.Valid)
                {
                    MessageBox.Show(response.Message);
                    _comm.SendMsg(System.Net.Http.HttpMethod.Post, "/markup/read/{clientid}",SelectedPdf.SourcePath, String.Empty, Sync.SyncSettings.GetProductName(), out response);
                    SelectedPdf.Save();
                }

            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Error SyncMarkupsCommand", DebugLog.Release);
            }
        }

        public ICommand ExportSpreadsheetCommand { get => GetValue<ICommand>(nameof(ExportSpreadsheet)); set => SetValue(value, nameof(ExportSpreadsheet)); }

        public void ExportSpreadsheet() {
            try {
                if(IssueControlContext==null)
                    return;
                var path = FileUtility.SaveFilePath(FileExtension.xlsx, false);
                if(string.IsNullOrEmpty(path))
                    return;
                bool append = false;
                if(File.Exists(path)) {
                    var dr = System.Windows.Forms.MessageBox.Show("Would you like to overwrite the file? Select YES to overwrite, NO to append to the existing worksheet and CANCEL to cancel export.", "Information", System.Windows.Forms.MessageBoxButtons.YesNoCancel);
                    if(dr == System.Windows.Forms.DialogResult.No) {
                        append = true;
                    }
                    else if(dr == System.Windows.Forms.DialogResult.Cancel) {
                        return;
                    }
                }
                if(append) {
                    using(XLWorkbook wb = new XLWorkbook(path)) {
                        IXLWorksheet worksheet = wb.Worksheets.Where(x => x.Name == "Markups").FirstOrDefault();
                        if(worksheet == null) {
                            worksheet = wb.Worksheets.Add("Markups");
                            // A workbook without a "Markups" sheet gets a fresh one, so it is
                            // written with its header row as in the overwrite case.
                            append = false;
                        }
                        this.DumpData(worksheet, append);
                        wb.Save();
                    }
                }
                else {
                    using(XLWorkbook wb = new XLWorkbook()) {
                        IXLWorksheet worksheet = wb.Worksheets.Add("Markups");
                        this.DumpData(worksheet, append);
                        wb.SaveAs(path);
                    }
                }
            }
            catch(Exception ex) {
                Log.LogException(ex, Severity.Critical, "Error SyncMarkupsCommand", DebugLog.Release);
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error");
            }
        }

        #region -------------Export excel----------

        /// <summary>
        /// Writes the issues of the current PDF to a worksheet
        /// </summary>
        /// <param name="worksheet">Target worksheet</param>
        /// <param name="append">True to append below the existing rows</param>
        private void DumpData(IXLWorksheet worksheet, bool append) {
            var issues = this.IssueControlContext.Children.Cast<IssueModelView>().ToList();            
            // i is the column and j the row, both starting at 1 as worksheet cells are numbered.
            int i = 1, j = 1;

            if(!append) {
                worksheet.Cell(j, i++).Value = "ID";
                worksheet.Cell(j, i++).Value = "Subject";
                worksheet.Cell(j, i++).Value = "Assignee";
                worksheet.Cell(j, i++).Value = "Status";
                worksheet.Cell(j, i++).Value = "Status Group";
                worksheet.Cell(j, i++).Value = "Status Name";
                worksheet.Cell(j, i++).Value = "Issue Type";
                worksheet.Cell(j, i++).Value = "Created";
                worksheet.Cell(j, i++).Value = "Modified";
                worksheet.Cell(j, i++).Value = "Modified 2";
                worksheet.Cell(j, i++).Value = "Page";
                worksheet.Cell(j, i++).Value = "Page Name";
                worksheet.Cell(j, i++).Value = "Contents";
                worksheet.Cell(j, i++).Value = "Layer";
                worksheet.Cell(j, i++).Value = "File Name";
                worksheet.Cell(j, i++).Value = "File Path";
                j++;
            }
            else {
                // Scans column 1 downward from row 1 for the first empty cell; j is
                // post-incremented, so after the loop it is one past that cell, and the j-- below
                // brings it back. Example: rows 1 to 5 filled means the scan exits with j = 7 and
                // j-- gives 6.
                while(!string.IsNullOrEmpty(worksheet.Cell(j++, i).Value.ToString())) {
                    // The scan stops at row 100000 so a column filled without gaps does not keep
                    // the loop running; in that case nothing is written to the worksheet.
                    if(j==100000) {
                        System.Windows.Forms.MessageBox.Show("Could not identify the cell where to start appending the data. Nothing was exported.", "Information");
                        return;
                    }
                }
                j--;
            }

            foreach (IssueModelView m in issues)
            {
                i = 1;
                Issue issue = m.IssueData;
                worksheet.Cell(j, i++).Value = issue.AnnotID;
                worksheet.Cell(j, i++).Value = issue.Subject;
                worksheet.Cell(j, i++).Value = issue.Assignee;
                worksheet.Cell(j, i++).Value = issue.CustomStatus.Group + " > " + issue.CustomStatus.Name;
                worksheet.Cell(j, i++).Value = issue.CustomStatus.Group;
                worksheet.Cell(j, i++).Value = issue.CustomStatus.Name;
                worksheet.Cell(j, i++).Value = issue.IssueType.ToString();
                worksheet.Cell(j, i++).Value = issue.CustomStatus.CreatedDate;
                worksheet.Cell(j, i++).Value = issue.CustomStatus.ModifiedDate;
                worksheet.Cell(j, i++).Value = issue.ModifiedDate;
                worksheet.Cell(j, i++).Value = issue.PageModel.Title;
                worksheet.Cell(j, i++).Value = issue.PageModel.Name;
                worksheet.Cell(j, i++).Value = issue.Contents;
                worksheet.Cell(j, i++).Value = issue.Layer;
                worksheet.Cell(j, i++).Value = SelectedPdf.FileName;
                worksheet.Cell(j, i++).Value = SelectedPdf.SourcePath;

                j++;
            }
        }
        #endregion
        public ICommand ShowActiveCommand { get => GetValue<ICommand>(nameof(ShowActive)); set => SetValue(value, nameof(ShowActive)); }

        public void ShowActive()
        {
            try
            {
                Sync.Models.ResponseModel response = new Sync.Models.ResponseModel();
                _comm.SendMsg(System.Net.Http.HttpMethod.Post, "/markup/getactive/{clientid}", String.Empty, String.Empty, Sync.SyncSettings.GetProductName(), out response);
                if (response.Valid)
                {
                    // Only the first active markup is used to select the matching issue.
                    var m = response.Markups.FirstOrDefault();
                    Console.WriteLine(m.Name);
                    if (this.IssueControlContext == null) return;
                    var item = IssueControlContext.Children.FirstOrDefault(o => m.Name.StartsWith(((Issue)o.OriginalModel).AnnotID)) as IssueModelView;
                    if (item == null) return;
                    this.IssueControlContext.SelectedModel=item;
                    this.IssueControlContext.SelectedModel.Selected=true;

                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Error ShowActiveCommand", DebugLog.Release);
            }
        }

        public ICommand HighlightActiveCommand { get => GetValue<ICommand>(nameof(HighlightActive)); set => SetValue(value, nameof(HighlightActive)); }

        public void HighlightActive()
        {
            try
            {
                Sync.Models.ResponseModel response = new Sync.Models.ResponseModel();
                if (this.IssueControlContext == null) return;
                var issue = this.IssueControlContext.SelectedModel?.IssueData;
                if (issue == null) return;
                List<IssueModelView> markups = this.IssueControlContext.Children.Cast<IssueModelView>().ToList();
                Sync.Models.StatusArgumentModel arg = new Sync.Models.StatusArgumentModel();
                Sync.Models.MarkupUpdateModel updatemodel = new Sync.Models.MarkupUpdateModel() { MarkupName = issue.AnnotID, Assignee = issue.Assignee, Status = issue.Status.ToString() };
                arg.MarkupUpdate.Add(updatemodel);
            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Error HighlightActiveCommand", DebugLog.Release);
            }
        }

        /// <summary>
        /// Shows a status note that is cleared by the timer
        /// </summary>
        /// <param name="message">Text of the note</param>
        public void SetStatusNote(string message) {
            StatusNote=message;
            // Each call starts the timer and subscribes T_Tick again; T_Tick unsubscribes once, so
            // calls made before the tick leave extra handlers that stay subscribed.
            _t.Start();
            _t.Elapsed+=T_Tick;
        }

        /// <summary>
        /// Runs on a System.Timers thread after the 10000 ms interval set in the constructor and
        /// clears the note.
        /// </summary>
        private void T_Tick(object sender, EventArgs e) {
            _t.Elapsed-=T_Tick;
            _t.Stop();
            StatusNote="";
        }


        /// <summary>
        /// This is a call back function invoked when the <see cref="IssueSummaryView"/> is initialized.
        /// It is guaranteed to be invoked once, only before the first time the view or child views of it
        /// are rendered by the view engine
        /// </summary>
        public void Initialize() {
            UpdateTitle();
            Platform_Initialize();
            this.PropertyChanged+=IssueSummaryViewModel_PropertyChanged;
            ImgZoomerControl=issueSumView.ImgZoomer;

            ImgZoomerControl.ImgZoomer.DoubleClick+=ImgZoomerControl_DoubleClick;
        }

        public async void IssueSummaryViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            try {
                if(e.PropertyName=="SelectedPdf") {
                    // A change of SelectedPdf is ignored while busy or importing, so a second load
                    // cannot start over a running one.
                    if(IsBusy || IsImporting)
                        return;
                    IsBusy=true;
                    ImgZoomerControl.Dispatcher.Invoke(() => {
                        ImgZoomerControl.ImgSource=null;
                        ImgZoomerControl.ImgZoomer.Reset();
                    });
                    // The running load is cancelled and a new token source is made, so the next
                    // load starts with a token that has not been cancelled.
                    Token.Cancel();
                    Token=new CancellationTokenSource();
                    // The short delay yields before the old issue list is cleaned, giving the
                    // cancelled work a moment to see the token.
                    await Task.Delay(1);
                    IssueControlContext?.Clean();
                    if(SelectedPdf!=null) {
                        GoBack();
                        SelectedPdf.ResetPage();
                        SelectedPdf.LoadCustomStatus();
                        IssueControlContext=AddIssueViewControl();
                        LoadingPDF=true;
                        await Task.Run(async () => await LoadIssues(SelectedPdf));
                        LoadingPDF=false;
                    }
                    if(IssueControlContext != null) {
                        IssueControlContext.ShowFilterPanel=SelectedPdf!=null;
                    }
                }
            }
            catch(Exception ex) {
                Log.LogException(ex, Severity.Critical, "Undefined Exception", DebugLog.Release);
            }
            finally {
                // IsBusy is cleared in finally so an exception during loading does not leave later
                // selections blocked.
                IsBusy=false;
            }
        }
        #region ----------ViewModel Methods----------
        public bool CheckIsBusy() {
            if(IsImporting) {
                AlertUser("Importing", "Please wait to finish importing markups.");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets/Sets the IsImporting
        /// </summary>
        public bool IsImporting { get => GetValue<bool>(); set => SetValue(value); }

        private async Task LoadIssues(PdfDocument pdfDocModel) {
            var prg=new ProgressBarModelView();
            try {
                if(pdfDocModel!=null) {
                    IsImporting=true;
                    var pages = pdfDocModel.GetChildren<PdfPage>();
                    prg.ParentViewModel = this;
                    prg.Mode=ProgressBarModelView.CountMode.Customized;
                    prg.ShowProgress = true;
                    ProgressModels.Add(prg);
                    // A document with no stored pages, or a refresh the user asked for, rebuilds
                    // issue models from the PDF itself; otherwise issues are read back from the
                    // stored pages.
                    if(pages.Count() == 0 || _userResponse == AskButtons.Refresh) {
                        pdfDocModel.GenerateIssueModels(this, IssueControlContext, _userResponse == AskButtons.Refresh);
                        pdfDocModel.Update();
                        // The answer is reset to Cancel so the next SelectedPdf change loads
                        // stored pages instead of rebuilding them again.
                        _userResponse=AskButtons.Cancel;
                    }
                    else {
                        int count = pages.Count();
                        prg.Maximum=count;
                        var issueModels = new List<ModelView>();
                        for(int i = 0; i<count; i++) {
                            prg.UpdateProgress(i+1, "Loading Issues...");
                            var pageModel = pages.ElementAt(i);
                            if(Token.IsCancellationRequested)
                                break;
                            // Each page can point to another document record through
                            // FKey_PdfDocument; the owning document is fetched again whenever the
                            // Id differs, so every page is bound to its own document.
                            if(pdfDocModel == null || pdfDocModel.Id != pageModel.FKey_PdfDocument){
                                    pdfDocModel=Globals.DBManager.GetModel<PdfDocument>(pageModel.FKey_PdfDocument);
                            }
                            pageModel.DocumentModel=pdfDocModel;
                            pageModel.ConvertFromDb();
                            // Only on the Web platform is the first page rendered right away and
                            // made the current page of the issue list.
                            if(i == 0 && Globals.PlatformType == PlatformType.Web) {
                                pageModel.Render(true);
                                IssueControlContext.SetCurrentPdfPage(pageModel);
                            }
                            var issues = pageModel.GetChildren<Issue>()
                                .Where(o => !o.IsUnknownIssue)
                                .ToList();
                            issues.ForEach(o => {
                                o.AnnotDic=pageModel.GetAnnotation(o.AnnotID).getAnnotDictionary();
                            });
                            issueModels.AddRange(issues.ToViewModel(IssueControlContext));
                        }
                        // Issues are collected on the worker thread and added all at once on the
                        // collection's dispatcher, because LoadIssues runs inside Task.Run.
                        this.IssueControlContext.Children.Dispatcher.Invoke(() => {
                            foreach(var issue in issueModels) {
                                this.IssueControlContext.Children.Add(issue);
                            }
                        });
                    }
                    IssueControlContext.CheckViewPages();
                    // After a cancel, filtering and sorting are skipped; CheckViewPages still runs
                    // on whatever was loaded.
                    if(!Token.IsCancellationRequested) {
                        IssueControlContext.FilterModels();
                        IssueControlContext.SortModels();
                    }
                }
            }
            catch(Exception ex) {
                Log.LogException(ex, Severity.Critical, "Error Importing PDF", DebugLog.Release);
            }
            finally {
                // The finally block always clears IsImporting and removes the progress bar, even
                // when loading fails or is cancelled.
                IsImporting=false;
                prg.ShowProgress=false;
                await ProgressModels.RemoveAsync(prg);
            }
        }

        /// <summary>
        /// Adds a new instance of <see cref="IssueControlViewModel"/>
        /// view model carrying the <see cref="IssueSummaryView"/>
        /// that renders child <see cref="ListIssueView"/>
        /// </summary>
        /// <returns>
        /// Returns an instance of <see cref="IssueControlViewModel"/>
        /// view model carrying the <see cref="IssueSummaryView"/>
        /// that renders child <see cref="ListIssueView"/>
        /// </returns>
        public IssueControlViewModel AddIssueViewControl() {
            IssueControlContext=new IssueControlViewModel(new IssueControlView());
            IssueControlContext.SetParentViewModel(this);
            IssueControlContext.Token=this.Token;
            ImgZoomerControl.IssueController=IssueControlContext;
            IssueControlContext.SetupFilterView();
            AddView(IssueControlContext.UiView);
            return IssueControlContext;
        }

        public override void GoBack() {
            if(ViewStack.Count > 0) {
                var lastView = ViewStack.Pop();
                AddView(lastView);
            }
        }

        /// <summary>
        /// AbortImportCommand: Gets/Sets the AbortImportCommand
        /// </summary>
        public ICommand AbortImportCommand { get => GetValue<ICommand>(nameof(AbortImport)); set => SetValue(value, nameof(AbortImport)); }
        /// <summary>
        /// Abort Import Command
        /// </summary>
        public async void AbortImport() {
            try {
                AskToAbortImport=true;
                if(AskUser("Abort!", "Do you want to abort Importing", ViewButtons.No|ViewButtons.Yes, MessageIcon.Warning)==ViewButtons.No)
                    return;
                Token.Cancel();
                // The wait gives the import time to see the cancel before a new token source
                // replaces it.
                await Task.Delay(3000);
                Token=new CancellationTokenSource();
            }
            catch(Exception ex) {
                Globals.Break();
                Log.LogException(ex, Severity.Critical, "Error AbortImport", DebugLog.Release);
            }
            finally {
                AskToAbortImport=false;
            }
        }
        #endregion
        public override void AddView(FrameworkElement view) {
            if(view is IssueDetailView) {
                ViewStack.Push(CurrentView);
            }
            CurrentView=view;
        }

        public void Save() {
            this.IssueControlContext.Save();
        }

        public Visibility SAVisibility { get => GetValue<Visibility>(); set => SetValue(value); }

        /// <summary>
        /// Gets or sets the command to remove the selected PDF
        /// </summary>
        public ICommand RemovePdfCommand { get => GetValue<ICommand>(nameof(RemovePdf)); set => SetValue(value, nameof(RemovePdf)); }

        public async void RemovePdf() {
            try {
                if(CheckIsBusy())
                    return;
                if(SelectedPdf == null)
                    return;
                if(AskRemoveCurrentPDF(AskButtons.Remove) == AskButtons.Cancel)
                    return;
                // When a progress bar is showing, the running load is cancelled and the removal
                // goes no further; the user has to remove again.
                if(ProgressModels.Any(o => o.ShowProgress)) {
                    Token.Cancel();
                    return;
                }
                // The handler is detached while the document is removed and SelectedPdf is set to
                // null, so these changes do not start a load.
                PropertyChanged-=IssueSummaryViewModel_PropertyChanged;
                int i = PdfDocs.IndexOf(SelectedPdf);
                // The index moves back one so the previous document is picked after removal; at
                // index 0 it stays at 0 and picks what was the next document.
                if(i > 0)
                    i--;
                SelectedPdf.Terminate();

                PdfDocs.Remove(SelectedPdf);
                SelectedPdf=null;
                // The handler is attached again only after a one second wait, so the load starts
                // only for the selection made below.
                await Task.Delay(1000);
                PropertyChanged+=IssueSummaryViewModel_PropertyChanged;
                if(PdfDocs.Any()) {
                    SelectedPdf=PdfDocs[i];
                }
                else {
                    SoftClear();
                    // SoftClear detaches the handler, so it is attached again here to keep
                    // selection changes working once a PDF is imported later.
                    PropertyChanged+=IssueSummaryViewModel_PropertyChanged;
                    SelectedPdf=null;
                    CurrentView=null;
                    ImgZoomerControl.ImgSource=null;
                }
                GC.Collect();
            }
            catch(Exception ex) {
                Log.LogException(ex, Severity.Critical, "Error {RemovePdf}", DebugLog.Release);
            }
        }

        public void UpdateTitle() {
            var dbPath = Globals.DBManager.GetDbPath();
            // Any database path containing "temp", in any case, counts as an untitled temporary
            // project.
            var title = dbPath.Contains("temp", StringComparison.OrdinalIgnoreCase) ? "Untitled" : Path.GetFileName(dbPath);
            IsTempProject=true;
            if(title!="Untitled") {
                ToolTip=dbPath;
                IsTempProject=false;
                Title=Path.GetFileName(title);
            }
            else {
                Title="Untitled";
            }
        }

        /// <summary>
        /// Gets or sets the command to import PDF files
        /// </summary>
        public ICommand ImportPdfCommand { get => GetValue<ICommand>(nameof(ImportPdf)); set => SetValue(value, nameof(ImportPdf)); }

        public void ImportPdf() {
            var o = new System.Windows.Forms.OpenFileDialog();
            try {
                if(CheckIsBusy())
                    return;
                if(!CheckLicense(null))
                    return;
                o.AddExtension=true;
                o.Filter="PDF document (.pdf)|*.pdf";
                o.Title="Open Issues File";
                o.Multiselect=true;
                if(o.ShowDialog()==System.Windows.Forms.DialogResult.OK) {
                    _userResponse=AskButtons.Cancel;
                    PdfDocument loaded = null;
                    IsBusy=true;
                    foreach(string path in o.FileNames) {
                        var pdfModel = ImportPdfFile(path, true);
                        if(loaded == null)
                            loaded=pdfModel;
                    }
                    IsBusy=false;
                    if(loaded!=null)
                        SelectedPdf=loaded;
                }
            }
            catch(Exception ex) {
                Log.LogException(ex, Severity.Critical, "Error {ImportPdf}", DebugLog.Release);
            }
            finally {
                o.Dispose();
            }
        }

        /// <summary>
        /// Gets or sets the command to refresh the selected PDF
        /// </summary>
        public ICommand RefreshPdfCommand { get => GetValue<ICommand>(nameof(RefreshPdf)); set => SetValue(value, nameof(RefreshPdf)); }

        public void RefreshPdf() {
            try {
                if(IsImporting)
                    return;
                if(SelectedPdf == null)
                    return;
                IssueControlContext.IsBusy = false;
                var sourcePdfPath = SelectedPdf.SourcePath;
                if(!File.Exists(sourcePdfPath)) {
                    AlertUser("File not Found", "Source File Path doesn't Exist");
                    return;
                }
                _userResponse = AskButtons.Cancel;
                var pdfModel = ImportPdfFile(sourcePdfPath, false);
                IsImporting=false;
                if(pdfModel != null)
                    SelectedPdf=pdfModel;
            }
            catch(Exception ex) {
                Log.LogException(ex, Severity.Critical, "Error {RefreshPdf}", DebugLog.Release);
            }
        }

        /// <summary>
        /// Imports a PDF file into the project
        /// </summary>
        /// <param name="sourcePdfPath">Path of pdf to import</param>
        /// <param name="usingFileDialog"> True when import is triggered by Import File is Dialog</param>
        /// <returns>The imported document, or null when the import was cancelled</returns>
        public PdfDocument ImportPdfFile(string sourcePdfPath, bool usingFileDialog) {
            var fileName = Path.GetFileName(sourcePdfPath);
            // The source file is copied under a new GUID name in a temp folder, so the stored
            // document never reads the user's file directly and two imports never share a copy.
            var path = Path.Combine(FileUtility.GetTempDirectory("PDF").FullName, $"{Guid.NewGuid().ToString("n")}.pdf");
            File.Copy(sourcePdfPath, path, true);
            SwitchesViewModel.Reset();//Reload switches if it was a layout importing by adding a pdf 
            var pdfDocPath = path;
            var condition = new QueryCondition();
            condition.Condition.And("FileName", fileName);
            var docModels = Globals.DBManager.GetModels<PdfDocument>(condition).ToList();
            // An existing name matters only while _userResponse is still Cancel; from the file
            // dialog it is turned away, and on refresh the user picks Refresh or Replace.
            if(docModels.Any() && _userResponse == AskButtons.Cancel) {
                if(usingFileDialog) {
                    if(WarnExistingPDF()==System.Windows.Forms.MessageBoxButtons.OK)
                        return null;
                }
                else {
                    AskButtons exsistingPDFBtns = AskButtons.Refresh|AskButtons.Replace;
                    _userResponse = AskRemoveCurrentPDF(exsistingPDFBtns);
                    if(_userResponse == AskButtons.Cancel) {
                        return null;
                    }
                }
            }
            PdfDocument docm = null;
            // Records are searched from last to first; only the first match by source file name
            // without extension is handled.
            for(int i = docModels.Count()-1; i>=0; i--) {
                docm=docModels.ElementAt(i);
                if(Path.GetFileNameWithoutExtension(docm.SourcePath) == Path.GetFileNameWithoutExtension(sourcePdfPath)) {
                    // Replace deletes the stored record and sets Id to 0; Refresh keeps it, so
                    // only new markups get imported.
                    if(_userResponse == AskButtons.Replace) {
                        docm.Terminate();
                        docModels.Remove(docm);
                        docm.Id=0;
                    }
                    docm?.Dispose();
                    break;
                }
            }
            // A document already in the list with the same source path is swapped in place: the
            // new model goes in after the old one and the old one is then removed, so the list
            // keeps its order.
            var itm = PdfDocs.FirstOrDefault(o => o.SourcePath==sourcePdfPath);
            var itmindex = itm==null ? -1:PdfDocs.IndexOf(itm);
            Token=new CancellationTokenSource();
            var pdfModel = new PdfDocument();
            if(itmindex != -1) {
                // IsImporting is set only for this in-place swap; it blocks selection changes
                // until RefreshPdf clears it.
                IsImporting=true;
                PdfDocs.Insert(itmindex+1, pdfModel);
                PdfDocs.RemoveAt(itmindex);
            }
            else {
                PdfDocs.Add(pdfModel);
            }
            pdfModel.FileName=fileName;
            pdfModel.SourcePath=sourcePdfPath;
            pdfModel.PdfBinary=null;
            pdfModel.SetPdfDocument(pdfDocPath);
            pdfModel.Save();
            IsBusy=false;
            return pdfModel;
        }

        /// <summary>
        /// Loads the PDF documents stored in the project
        /// </summary>
        public void LoadPDFDocuments() {
            var con = new QueryCondition();
            con.Addcolumn<PdfDocument>(nameof(PdfDocument.FileName));
            con.Addcolumn<PdfDocument>(nameof(PdfDocument.Id));
            con.Addcolumn<PdfDocument>(nameof(PdfDocument.SourcePath));
            con.Addcolumn<PdfDocument>(nameof(PdfDocument.CustomColumnNamesJson));
            var pdfDocModels = Globals.DBManager.GetModels<PdfDocument>(con);
            foreach(var model in pdfDocModels) {
                model.ConvertFromDb();
                PdfDocs.Add(model);
            }
            var model1 = PdfDocs.FirstOrDefault();
            if(model1!=null)
                SelectedPdf=model1;
            else if(!Globals.DBManager.GetDbPath().Contains("Temp"))
                this.SetStatusNote("This project has no PDF Document Stored.");
        }

        private AskButtons AskRemoveCurrentPDF(AskButtons bts)
        {
            string title = "Refresh PDF";
            string message = "The file with the same name is already in the project.\nRefresh – Imports ONLY new markups and maintains existing edits.\nReplace – Imports ALL markups and replaces existing edits.";
            AskButtons buttons = AskButtons.Cancel;
            buttons |=bts;
            if(bts.HasFlag(AskButtons.Remove))
            {
                title = "Remove PDF";
                message = "Are you sure you want to remove active PDF and it's markups from the MelbeNix project?";
            }
            return AskUser(title, message, buttons, MessageIcon.Question);
        }

        private System.Windows.Forms.MessageBoxButtons WarnExistingPDF()
        {
            string title = "Existing PDF";
            string message = "The PDF file with the same name already exists in the project. Use refresh/reload if you want to import the file again.";
            System.Windows.Forms.MessageBoxButtons buttons = System.Windows.Forms.MessageBoxButtons.OK;
            return AskUser(title, message, buttons, MessageIcon.Question);

        }


        /// <summary>
        /// Provides an overloadable mehtod to reload view in runtime
        /// </summary>
        public override Task Reload() => IssueControlContext?.Reload() ?? Task.CompletedTask;

        public string ToolTip { get => GetValue<string>(); set => SetValue(value); }
        /// <summary>
        /// Soft clear the screan.
        /// </summary>
        public void SoftClear() {
            // The token is cancelled first so running loads stop before lists and documents are
            // disposed.
            this.Token.Cancel();
            this.PropertyChanged-=IssueSummaryViewModel_PropertyChanged;
            IsBusy=false;
            IssueControlContext?.Clean(null, null);
            Platform_CleanSnapShotView();
            ViewStack.Clear();
            Children.ClearAllItems();
            foreach(var doc in PdfDocs) {
                doc.Dispose();
            }
            SelectedPdf=null;
            PdfDocs.ClearAllItems();

            ImgZoomerControl.ImgSource=null;
            IsTempProject=true;
            Title="Untitled";
            Token=new System.Threading.CancellationTokenSource();
        }
        /// <summary>
        /// Clean up the view model and its children.
        /// </summary>
        public override void Clean() {
            ImgZoomerControl.ImgZoomer.DoubleClick-=ImgZoomerControl_DoubleClick;
            SoftClear();
            PropertyChanged-=IssueSummaryViewModel_PropertyChanged;
            base.Clean();
            // The database manager is disposed last, after SoftClear has disposed the documents.
            Globals.DBManager.Dispose();
        }

        public PdfDocument SelectedPdf {
            get => GetValue<PdfDocument>();
            set {
                if(value != null) {
                    // Selecting the same document again, or selecting while an import runs, does
                    // nothing; a null value disposes the current document first.
                    if(value.Equals(SelectedPdf) || CheckIsBusy())
                        return;
                }
                else {
                    SelectedPdf?.Dispose();
                }
                SetValue(value);
                // Settings are reloaded on every change that reaches SetValue, null included.
                Settings.LoadSettings();
            }
        }
        /// <summary>
        /// Gets/Sets the <c><see cref="PdfViewer"/></c> Control
        /// </summary>
        public PdfViewer ImgZoomerControl { get; set; }

        /// <summary>
        /// CopyViewNameCommand Command to copy and paste sheet title from autocad to clipboard
        /// </summary>
        public ICommand CopySheetTitleCommand { get => GetValue<ICommand>(nameof(CopySheetTitle)); set => SetValue(value, nameof(CopySheetTitle)); }

       public void CopySheetTitle() {
            try {
                Platform_CopySheetTitle();
            }
            catch(Exception ex) {
                Log.LogException(ex, Severity.Critical, "Error CopySheetTitle", DebugLog.Release);
            }
        }

        /// <summary>
        /// Gets/sets show control command display license pop-up
        /// </summary>
        public ICommand ShowLicenseCommand =>
           new RelayCommand(ShowLicense, () => true);

        public void ShowLicense() {
            try {
                Msg.ShowLicenseDialog();
            }
            catch(Exception ex) {
                Log.LogException(ex, Severity.Critical, "Error ShowLicense", DebugLog.Release);
            }
        }


        private void ImgZoomerControl_DoubleClick(object sender, EventArgs e)
        {
            try
            {
                if(IssueControlContext != null && IssueControlContext.SelectedModel!=null)
                    IssueControlContext.SelectedModel.ZoomToIssue(this.issueSumView.ImgZoomer.ImgZoomer);

            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Undefined Exception", DebugLog.Release);
            }

        }






        #region Project Integration
        public async void AddRecentProject(FlProject flProj)
        {
            // Entry 0 is the "Recent Projects" title added in the constructor, so the search and
            // the insert skip it and the newest project goes right below it.
            var prj = ProjectList.Skip(1).FirstOrDefault(o=>((FlProject)o.OriginalModel).ProjectPath.EQ(flProj.ProjectPath));
            if (prj == null)
            {
                prj = new ProjectViewModel();
                prj.IsVisible=true;
                prj.Init(flProj);
            }
            prj.UiView=UiView;
            prj.ParentViewModel=this;
            // Every copy of the entry is removed before it is put back at position 1, so a project
            // is listed only once.
            while (ProjectList.Contains(prj))
            {
                ProjectList.Remove(prj);
                await Task.Delay(2);
            }
            ProjectList.Insert(1, prj);
            OpenProjectListPop=false;
        }

        
        #endregion



        /// <summary>
        /// Describes the request type of Warning messagebox
        /// </summary>
        public enum AskButtons
        {
            /// <summary>
            /// Values are separate bits so they can be joined as flags, as in Refresh|Replace.
            /// </summary>
            Cancel=1,
            Replace=4,
            Remove=8,
            Refresh=16
        }
    }
}
