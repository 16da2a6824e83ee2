/*
 * Drives the detail page for one issue: it holds the selected issue, its snapshot rows, and the
 * navigation, status, comment, PDF preview and close commands bound by the view. The parent
 * IssueControlViewModel owns the filtered issue list; index navigation reads this class's ColView,
 * while TotalCount and the empty check read the parent's ColView. Moving next or previous first
 * pushes snapshot edits through UpdateSnapShots and refilters through the parent. It then picks a
 * model by PreviousIndex and calls CheckNavigationStatus to sync switches, parent selection,
 * status context and button states. GoBack saves and returns to the summary, then calls Clean,
 * which disposes the PDF viewer and snapshots and empties the state.
 */
using Daldevik.Core.Mvvm.Models;
using Daldevik.Core.Mvvm.ModelViews;
using Daldevik.Core.Mvvm.Views;
using Daldevik.Utility;
using Daldevik.Utility.Mvvm;
using Daldevik.Utility.Mvvm.ModelViews;
using Daldevik.Utility.Mvvm.ViewModels;
using Microsoft.VisualStudio.PlatformUI;
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Daldevik.Core.Mvvm.ViewModels;
public class IssueDetailViewModel : ViewModel, IStatutable
{
    /// <summary>
    /// Position of the selected issue in ColView, carried between navigation calls; SetState
    /// recomputes it from the current ColView.
    /// </summary>
    public int PreviousIndex;
    /// <summary>
    /// ColView count seen by the last NextDetailIssue; a different count after refiltering means
    /// the list changed under the current index.
    /// </summary>
    public int PreviousCount;

    private void Platform_InitializeExtraCommand()
    {
        
    }
    /// <summary>
    /// Revit and the standalone app own the window by their main window; PreviewPDF then shows it
    /// as a dialog.
    /// </summary>
    private void Plateform_SetExternalWindowSettings(Window win)
    {
        // AutoCAD takes its own path because its API shows the window itself; other platforms only
        // set minimum size and owner, and PreviewPDF shows the dialog.
        switch (Globals.PlatformType)
        {
            case Platform.ACAD: Plateform_SetExternalWindowSettings_Acad(win); break;
            default:
                win.MinWidth = 300;
                win.MinHeight = 200;
                WpfUtil.SetWPFOwnerWindowFor(Globals.MainWindowHandle, win);
                break;
        }
    }

    private void Plateform_SetExternalWindowSettings_Acad(Window win)
    {
        win.MinWidth = 300;
        win.MinHeight = 200;
        // The window is shown modally here, owned by the AutoCAD main window, which is why
        // PreviewPDF skips ShowDialog on AutoCAD.
        Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle, win, true);
    }

    /// <summary>
    /// Acts on the currently selected snapshot; with none selected nothing is shown.
    /// </summary>
    private void Platform_ViewImage()
    {
        if (SelectedSnapShot == null) return;
        SelectedSnapShot.ShowImage();
    }
    /// <summary>
    /// Rows for SelectedModel's snapshots, filled by LoadSnapShots and AddComment; UpdateSnapShots
    /// saves through them and Clean disposes their models.
    /// </summary>
    public ObservableRangeCollection<ModelView> SnapItems { get; set; } = [];

    public IssueDetailViewModel()
    {
        NextDetailIssueCommand = new DelegateCommand(NextDetailIssue);
        PreviousDetailIssueCommand = new DelegateCommand(PreviousDetailIssue);
        AddCommentCommand = new DelegateCommand(AddComment);
        TerminateCommentCommand = new DelegateCommand<SnapShotItemModelView>(TerminateComment);
        CloseIssueCommand = new DelegateCommand(CloseIssue);
        PreviewPDFCommand = new DelegateCommand(PreviewPDF);
        ShowImageCommand = new DelegateCommand<SnapShotItemModelView>(ShowImage);
        // Gets its own clone of the shared StatusesViewModel, built with this view model, so
        // status selection is held per detail page.
        StatusesContext = StatusesViewModel.Instance.Clone(this);
    }
    public override Task Reload()
    {
        // Re-applies the issue's current status, which through SetState also refreshes
        // PreviousIndex and the completion button before the base reload.
        SetState(SelectedModel.Status);
        return base.Reload();
    }

    public bool SnapListIsExpanded
    {
        get => GetValue<bool>();

        set => SetValue(value);
    }
    private IssueControlViewModel issueCtrlModel => ParentViewModel as IssueControlViewModel;

    /// <summary>
    /// Called when an issue is opened; LoadSnapShots is async void, so this try only covers its
    /// work up to its first await.
    /// </summary>
    public void UpdateSelection(IssueModelView selectedModel)
    {
        try
        {
            SelectedModel = selectedModel;
            if (SelectedModel == null) return;
            SelectedModel.UpdateIssueType();
            LoadSnapShots(SelectedModel);

        }
        catch (Exception ex)
        {
            // Clears the busy flag so a failed load does not leave the issue marked busy.
            SelectedModel.IsBusy = false;
            Utility.Log.LogException(ex, Severity.Critical, "Undefined Exception", DebugLog.Release);
        }
    }

    public SnapShotItemModelView SelectedSnapShot { get => GetValue<SnapShotItemModelView>(); set => SetValue(value); }
    public ICommand ShowImageCommand { get => GetValue<ICommand>("ShowImage"); set => SetValue(value, "ShowImage"); }
    public void ShowImage(SnapShotItemModelView SnapShotItemModelViewModel)
    {
        try
        {
            Platform_ViewImage();
        }
        catch (Exception ex)
        {
            Utility.Log.LogException(ex, Severity.Critical, "Error {ShowImage}", DebugLog.Release);
        }
    }
    public bool IsMouseOverImage { get => GetValue<bool>(); set => SetValue(value); }
    public bool IsNextEnabled { get => GetValue<bool>(); set => SetValue(value); }
    public bool IsPreviousEnabled { get => GetValue<bool>(); set => SetValue(value); }
    public IssueModelView SelectedModel { get => GetValue<IssueModelView>(); set => SetValue(value); }
    public bool IsCompletedEnabled { get => GetValue<bool>(); set => SetValue(value); }

    public ICommand NextDetailIssueCommand
    {
        get => GetValue<ICommand>("NextDetailIssue");
        set => SetValue(value, "NextDetailIssue");
    }
    /// <summary>
    /// Example: PreviousIndex 2, PreviousCount 5. If ColView still has 5 after FilterModels,
    /// PreviousIndex becomes 3 and the fourth issue is shown, with PrepareNextModel(4). If
    /// refiltering left 4, the index stays 2 and whatever issue now sits there is shown, with
    /// PrepareNextModel(3).
    /// </summary>
    public async void NextDetailIssue()
    {
        try
        {
            // Requests are ignored while the parent list is busy.
            if (issueCtrlModel.IsBusy) return;
            UpdateSnapShots();
            // On the standalone app, markup display in the switch control is turned back on before
            // moving.
            if (Globals.PlatformType == Platform.SA) ((IssueDetailView)UiView).switchCtrl.ViewModel.DisplayMarkup = true;
            issueCtrlModel.FilterModels();
            var totalCount = ColView.Cast<IssueModelView>().Count();

            int selectedIndex = PreviousIndex;
            if (totalCount != PreviousCount)
            {
                SelectedModel = ColView.Cast<IssueModelView>().ElementAt(PreviousIndex);
                SelectedModel.Selected = true;
            }
            else
            {
                SelectedModel = ColView.Cast<IssueModelView>().ElementAt(++PreviousIndex);
                selectedIndex = PreviousIndex;
            }
            // Stored so the next call can tell whether refiltering changed the list.
            PreviousCount = totalCount;
            PrepareNextModel(selectedIndex + 1);
            CheckNavigationStatus();
        }
        catch (Exception ex)
        {
            Utility.Log.LogException(ex, Severity.Critical, "Error {NextDetailIssue}", DebugLog.Release);
            // On failure while Busy is set, button states are re-evaluated and Busy is cleared.
            if (Busy)
            {
                CheckNavigationStatus();
                Busy = false;
            }
        }
    }
    
    public async void LoadSnapShots(IssueModelView selectedModel)
    {
        // Cleared first, so an issue without data ends with an empty list.
        SnapItems.ClearAllItems();
        if (selectedModel?.IssueData == null) return;
        var ssitems = selectedModel.IssueData.GetChildren<SnapShot>();
        foreach (var ss in ssitems)
        {
            // Each snapshot is wrapped with this view model as owner and awaited in turn, keeping
            // the issue's child order.
            await SnapItems.AddItemAsync( ss.ToViewModel( this)); 
        }
        // The last snapshot of the loaded issue is selected, once its snapshots are in the list.
        SelectedSnapShot = SnapItems.LastOrDefault() as SnapShotItemModelView;
        SnapListIsExpanded = SnapItems.Any();
    }

    public ICommand PreviousDetailIssueCommand
    {
        get => GetValue<ICommand>("PreviousDetailIssue");
        set => SetValue(value, "PreviousDetailIssue");
    }
    /// <summary>
    /// Example: PreviousIndex 3 becomes 2; at 0 Math.Max keeps it at 0, so the first issue is shown
    /// again. Unlike NextDetailIssue, PrepareNextModel gets the shown index itself.
    /// </summary>
    public void PreviousDetailIssue()
    {
        try
        {
            if (issueCtrlModel.IsBusy) return;
            UpdateSnapShots();
            if (Globals.PlatformType == Platform.SA) ((IssueDetailView)UiView).switchCtrl.ViewModel.DisplayMarkup = true;
            issueCtrlModel.FilterModels();
            PreviousIndex =Math.Max(0,--PreviousIndex);
            SelectedModel = ColView.Cast<IssueModelView>().ElementAt(PreviousIndex);

            PrepareNextModel(PreviousIndex);
            CheckNavigationStatus();
        }
        catch (Exception ex)
        {
            Utility.Log.LogException(ex, Severity.Critical, "Error {PreviousDetailIssue}", DebugLog.Release);
            if (Busy)
            {
                CheckNavigationStatus();
                Busy = false;
            }
        }
    }
    /// <summary>
    /// Loads the photo count of the issue at index v ahead of time, only when v is within ColView
    /// and that issue's data is not parsed yet.
    /// </summary>
    public void PrepareNextModel(int v)
    {
        // The index is into the filtered view, so the item is read from the same view.
        if (v >= 0 && ColView.Cast<ModelView>().Count() > v)
        {
            var issueModel = ColView.Cast<ModelView>().ElementAt(v) as IssueModelView;
            if (!issueModel.IssueData.IsParsed) issueModel.UpdatePhotoCount();
        }
    }

    /// <summary>
    /// A new command is built on every read, and it can always execute.
    /// </summary>
    public ICommand UpdateSnapShotsCommand => new DelegateCommand(UpdateSnapShots, () => true);
    /// <summary>
    /// Calls Update on each snapshot's model; an exception stops the loop, so later snapshots are
    /// not updated, and it is logged.
    /// </summary>
    public void UpdateSnapShots()
    {
        try
        {
            foreach (ModelView mv in SnapItems)
            {
                mv.OriginalModel.Update();
            }
        }
        catch (Exception ex)
        {
            Utility.Log.LogException(ex, Severity.Critical, "Error UpdateSnapShots", DebugLog.Release);
        }
    }

    public bool StatePopUpOpened { get => GetValue<bool>(); set => SetValue(value); }

    public StatusesViewModel StatusesContext { get => GetValue<StatusesViewModel>(); set => SetValue(value); }
    /// <summary>
    /// Counts the parent's ColView on the parent view's dispatcher, so reads from other threads are
    /// marshalled to the UI thread.
    /// </summary>
    public int TotalCount => issueCtrlModel.UiView.Dispatcher.Invoke(() => issueCtrlModel.ColView.Cast<IssueModelView>().Count());
    public ICollectionView ColView { get; set; }

    /// <summary>
    /// When the parent's filtered list is empty, it returns to the summary instead of syncing.
    /// </summary>
    public async void CheckNavigationStatus()
    {
        StatePopUpOpened = false;
        
        if (!issueCtrlModel.ColView.Cast<IssueModelView>().Any())
        {
            GoBack();
            return;
        }
        var detailView = (IssueDetailView)UiView;
        // The summary's snapshot view is cleared before the new issue is shown.
        this.GetParentViewModel<IssueSummaryViewModel>().Platform_CleanSnapShotView();
        // The switches are skipped on AutoCAD, and on Revit, where they have no view model (Switches).
        if (Globals.PlatformType == Platform.SA)
        {
            while (detailView.switchCtrl.ViewModel == null) await Task.Delay(10);
            // The loop above waits for the switch control to get its view model before handing it
            // the issue.
            detailView.switchCtrl.ViewModel.SelectedModel = SelectedModel;
        }
        issueCtrlModel.SelectedModel = SelectedModel;
        StatusesContext.SelectedStatusModel = SelectedModel.IssueData.CustomStatus;
        // Completing is allowed unless the issue already carries the default completed status.
        IsCompletedEnabled = !SelectedModel.IssueData.CustomStatus.Equals(StatusesViewModel.Instance.DefaultCompleted);
        UpdateNext();
        UpdateStatus();
        // The embedded viewer, when present, zooms to the issue.
        if(PdfViewControl != null) SelectedModel.ZoomToIssue(PdfViewControl.ImgZoomer);
    }

    private void UpdateStatus()
    {
        StatusesContext.UpdateSelection(SelectedModel.Status);
    }

    /// <summary>
    /// Example: five issues, selected at index 4 gives Previous on and Next off; at 0 it gives
    /// Previous off and Next on. If the issue is missing from ColView, IndexOf gives -1 and both
    /// stay on.
    /// </summary>
    private void UpdateNext()
    {
        if (TotalCount == 1)
        {
            IsNextEnabled = false;
            IsPreviousEnabled = false;
            return;
        }
        var colitems = ColView.Cast<IssueModelView>().ToList();
        var selIndex = colitems.IndexOf(SelectedModel);
        IsPreviousEnabled = selIndex == 0 ? false : true;
        IsNextEnabled = colitems.Count - 1 > selIndex;
    }
    public ICommand AddCommentCommand { get => GetValue<ICommand>("AddComment"); set => SetValue(value, "AddComment"); }

    /// <summary>
    /// SelectedModel.CaptureView is called with an empty comment; the new row is selected, appended
    /// and the list expanded.
    /// </summary>
    public async void AddComment()
    {
        try
        {
           var ss = await SelectedModel.CaptureView("");
           var mv=  ss.ToViewModel(this);
            mv.Selected= true;
            SnapItems.Add(mv);
            SnapListIsExpanded = true;
        }
        catch (Exception ex)
        {
            Utility.Log.LogException(ex, Severity.Critical, "Error {AddComment}", DebugLog.Release);
        }
    }
    public ICommand TerminateCommentCommand { get => GetValue<ICommand>("TerminateComment"); set => SetValue(value, "TerminateComment"); }
    /// <summary>
    /// The snapshot model is terminated before its row is removed; selection then moves to the
    /// first remaining row, or null when none remain.
    /// </summary>
    public void TerminateComment(SnapShotItemModelView snapModel)
    {
        try
        {
            var indx = SnapItems.IndexOf( snapModel);
            snapModel.OriginalModel.Terminate();
            SnapItems.Remove(snapModel);
            SelectedSnapShot = (SnapShotItemModelView?)SnapItems.FirstOrDefault();
        }
        catch (Exception ex)
        {
            Utility.Log.LogException(ex, Severity.Critical, "Error {TerminateComment}", DebugLog.Release);
        }
    }
    /// <summary>
    /// Issue data and snapshots are saved while SelectedModel is still set, and Clean comes last so
    /// nothing it clears is needed before. The parent list scrolls the item to center, with a 100
    /// ms pause before the summary navigates back and the list is refiltered.
    /// </summary>
    public override async void GoBack()
    {
        try
        {
            if (SelectedModel != null)
            {
                SelectedModel.IssueData.Update();
                UpdateSnapShots();
                issueCtrlModel.SelectedModel = SelectedModel;
            }
            var pviewmodel = this.GetParentViewModel<IssueSummaryViewModel>();

            (issueCtrlModel.UiView as IssueControlView).ScrollItemToCenter();
            await Task.Delay(100);
            pviewmodel.GoBack();
            issueCtrlModel.FilterModels();
            Clean();
        }
        catch (Exception ex)
        {
            Utility.Log.LogException(ex, Severity.Critical, "Error {GoBack}", DebugLog.Release);
        }
    }

    /// <summary>
    /// Applies the status, closes the status button, and resets PreviousIndex to the issue's place
    /// in ColView (-1 if absent) so navigation resumes from there.
    /// </summary>
    public void SetState(StatusModel selectedStatus)
    {
        try
        {
            SelectedModel.SetState(selectedStatus);
            StatusesContext.IsStatusButtonOpened = false;
           PreviousIndex= ColView.Cast<IssueModelView>().ToList().IndexOf(SelectedModel);
            IsCompletedEnabled = !SelectedModel.IssueData.CustomStatus.Equals(StatusesViewModel.Instance.DefaultCompleted);
        }
        catch (Exception ex)
        {
            Utility.Log.LogException(ex, Severity.Critical, "Error {SetState}", DebugLog.Release);
        }
    }

    /// <summary>
    /// The captured bitmap is stored as PNG bytes in ImgBin; with no bitmap the snapshot is still
    /// saved without an image. It is saved, added as a child of the issue, updated, and the photo
    /// count refreshed. On failure the error is shown and logged and null is returned.
    /// </summary>
    public async Task<SnapShot> CaptureView(string comment)
    {
         
        try
        {
            System.Drawing.Bitmap bmp = null;
            bmp = await SelectedModel.Platform_CaptureImage();
            var isuObj = SelectedModel?.IssueData;
            SnapShot snapShotInfo = new SnapShot();
            if (bmp != null)
            {
                var stream = new System.IO.MemoryStream();
                bmp.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                stream.Position = 0;
                bmp.Dispose();
                bmp = null;
                snapShotInfo.ImgBin = stream.ToArray();
            }
            
            snapShotInfo.Comment = comment;
            snapShotInfo.Save();
            isuObj.AddChild(snapShotInfo);
            snapShotInfo.Update();
            SelectedModel.UpdatePhotoCount();
            return snapShotInfo;
        }
        catch (Exception ex)
        {
            ShowException(ex, "Error Capturing Image");
            Utility.Log.LogException(ex);
        }
        return null;
    }
    public ICommand PreviewPDFCommand { get => GetValue<ICommand>("PreviewPDF"); set => SetValue(value, "PreviewPDF"); }
    /// <summary>
    /// Opens a separate window whose viewer shares the embedded viewer's image source and the
    /// parent controller, so PdfViewControl must be set.
    /// </summary>
    public async void PreviewPDF()
    {
        try
        {
            if(SelectedModel?.IssueData != null)
            {
                var win = new Window();
                 win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                var pdfView = new Daldevik.Core.Mvvm.Views.PdfViewer();
                pdfView.IssueController = this.issueCtrlModel;
                pdfView.ImgSource = PdfViewControl.ImgSource;

                win.Content = pdfView;

                // Zooms once the window has shown the new viewer, since the zoom needs the
                // rendered image.
                win.ContentRendered += async (s, e) =>
                {
                    await Task.Delay(200); //we need to wait for pdf viewer to finish rendering  
                    SelectedModel.ZoomToIssue(pdfView.ImgZoomer);
                };

                //this allows escape to close the window
                WeakEventManager<Window, KeyEventArgs>.AddHandler(win, "KeyDown", Win_KeyDown);

                Plateform_SetExternalWindowSettings(win);

                
                // On AutoCAD the window was already shown modally in
                // Plateform_SetExternalWindowSettings_Acad; elsewhere the key handler is removed
                // once the dialog closes.
                if (Globals.PlatformType != Platform.ACAD)
                {
                    win.ShowDialog();
                    WeakEventManager<Window, KeyEventArgs>.RemoveHandler(win, "KeyDown", Win_KeyDown);
                }
            }
        }
        catch (Exception ex)
        {
            Utility.Log.LogException(ex, Severity.Critical, "Error {PreviewPDF}", DebugLog.Release);
        }
    }

    public override void Clean()
    {
        // Every snapshot model is disposed before the rows are cleared, and selection reset before
        // base cleanup.
        PdfViewControl?.Dispose();
        PdfViewControl = null;
        foreach (ModelView mv in SnapItems)
        {
            ((SnapShot)mv.OriginalModel).Dispose();
        }
        SnapItems.ClearAllItems();
        SelectedModel = null;
        SelectedSnapShot = null;
        
        base.Clean();
    }
    /// <summary>
    /// Cleans up, then forces a garbage collection.
    /// </summary>
    public void Terminate()
    {
        Clean();
        GC.Collect();
    }
    private void Win_KeyDown(object sender, KeyEventArgs e)
    {
        try
        {
            // Escape closes the window that raised the event.
            if (e.Key == Key.Escape)
            {
                ((Window)sender).Close();
            }
        }
        catch (Exception ex)
        {
            Utility.Log.LogException(ex, Severity.Critical, "Undefined Exception", DebugLog.Release);
        }
    }

    public ICommand CloseIssueCommand { get => GetValue<ICommand>("CloseIssue"); set => SetValue(value, "CloseIssue"); }
    /// <summary>
    /// The button flag is cleared at once, so repeat clicks during the await are ignored.
    /// </summary>
    public async void CloseIssue()
    {
        try
        {
            if (!IsCompletedEnabled) return;
            IsCompletedEnabled = false;
            if (Globals.PlatformType == Platform.SA) ((IssueDetailView)this.UiView).switchCtrl.ViewModel.DisplayMarkup = true;
            await SelectedModel.CloseIssue();
            UpdateSnapShots();
            bool hasIndex = false;
            // Example: TotalCount 5 with the issue at index 2 moves to the next issue; at index 4,
            // or with TotalCount 1, it returns to the summary.
            if (TotalCount > 1) hasIndex = TotalCount - 1 != ColView.Cast<IssueModelView>().ToList().IndexOf(SelectedModel);
            if (hasIndex)
            {
                NextDetailIssue();
            }
            else
            {
                // Nulled so GoBack skips saving the closed issue and syncing it to the parent.
                SelectedModel = null;
                GoBack();
            }
        }
        catch (Exception ex)
        {
            Utility.Log.LogException(ex, Severity.Critical, "Error {CloseIssue}", DebugLog.Release);
        }
    }

    /// <summary>
    /// Embedded viewer, disposed and nulled by Clean; CheckNavigationStatus and PreviewPDF read it.
    /// </summary>
    public Core.Mvvm.Views.PdfViewer PdfViewControl { get; set; }
}
