/*
 * Backs the settings view. Init fills the assignee and family-and-type column lists from the
 * selected PDF's custom columns, adds the platform import checkboxes and sets up the completed
 * status, all seeded from Settings.Instance. Save copies the selections back into
 * Settings.Instance, saves it, sets SaveRequested and asks MainPageViewModel to go back, which
 * then reloads the issue summary; Cancel only goes back. ACAD and REVIT each route to their own
 * loader and updater through the Platform_ switches.
 */
using Daldevik.Core.Mvvm.Models;
using Daldevik.Core.Mvvm.ModelViews;
using Daldevik.Core.Mvvm.ViewModels;
using Daldevik.Database.Abstracts;
using Daldevik.Mvvm.Views;
using Daldevik.Utility;
using Daldevik.Utility.Extensions;
using Daldevik.Utility.Mvvm;
using Daldevik.Utility.Mvvm.ViewModels;
using Microsoft.VisualStudio.PlatformUI;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Daldevik.Mvvm.ViewModels;

public partial class SettingsViewModel : ViewModel, IStatutable
{
    #region Import Settings

    /// <summary>
    /// The add order must match the indices read in Platform_UpdateSettings_Acad: the PDF matcher
    /// is added first and the sheet set item second.
    /// </summary>
    private void Platform_LoadImportSettings_Acad()
    {
        AddPDFMatcher();
        AddSheetSet();
    }

    /// <summary>
    /// Seeds both the list item's check state and the LookInSheetSet property from the stored
    /// setting; only the item's Selected value is read back when settings are updated.
    /// </summary>
    private void AddSheetSet()
    {
        ViewModel sheetSetListItem = new()
        {
            Title = "Find layout in sheetset first",
            Selected = Settings.Instance.LookInSheetSets
        };
        LookInSheetSet = Settings.Instance.LookInSheetSets;
        sheetSetListItem.Hint = "The tool will try to find layout in sheet set first, before finding layouts in opened drawings."; 
        DisplaySettings.Add(sheetSetListItem);
    }

    private void AddPDFMatcher()
    {
        ViewModel pdfMatchListItem = new()
        {
            Title = "Partial layout name matching",
            Selected = Settings.Instance.PDFMatcher
        };
        PDFMatcher = Settings.Instance.PDFMatcher;
        pdfMatchListItem.Hint= "Partially match ACAD layout name with the PDF page name.";
        DisplaySettings.Add(pdfMatchListItem);
    }

    #endregion

    #region Update Settings

    private void Platform_UpdateSettings_Acad()
    {
        // Reads the items back by position, so index 0 is the PDF matcher item and index 1 is the
        // sheet set item.
        Settings.Instance.PDFMatcher = DisplaySettings[0].Selected;
        Settings.Instance.LookInSheetSets = DisplaySettings[1].Selected;
    }

    #endregion

    #region Platform

    /// <summary>
    /// The standalone app has no layouts or sheets to look up, so it lists no import settings.
    /// </summary>
    private void Platform_LoadImportSettings()
    {
        switch (Globals.PlatformType)
        {
            case Platform.ACAD: Platform_LoadImportSettings_Acad(); break;
            case Platform.REVIT: Platform_LoadImportSettings_Revit(); break;
        }
    }

    /// <summary>
    /// Platforms other than ACAD and REVIT write no platform settings.
    /// </summary>
    private void Platform_UpdateSettings()
    {
        switch (Globals.PlatformType)
        {
            case Platform.ACAD: Platform_UpdateSettings_Acad(); break;
            case Platform.REVIT: Platform_UpdateSettings_Revit(); break;
        }
    }

    #endregion

    #region Properties

    public StatusesViewModel StatusesContext
    {
        get => GetValue<StatusesViewModel>();
        set => SetValue(value);
    }

    public bool PDFMatcher
    {
        get => GetValue<bool>();
        set => SetValue(value);
    }

    public bool LookInSheetSet
    {
        get => GetValue<bool>();
        set => SetValue(value);
    }

    public bool ShowBackgroundColor
    {
        get => GetValue<bool>();
        set => SetValue(value);
    }

    /// <summary>
    /// True for each of the three listed platforms; any other value of Globals.PlatformType hides
    /// the per-platform section.
    /// </summary>
    public bool ShowPerPlatformSettings => Globals.PlatformType == Platform.ACAD || Globals.PlatformType ==  Platform.REVIT || Globals.PlatformType == Platform.SA;
    public bool ShowFamilyInsert => Globals.PlatformType == Platform.REVIT;
    public bool ShowAssignee => Globals.PlatformType == Platform.ACAD || Globals.PlatformType == Platform.REVIT || Globals.PlatformType == Platform.SA;

    public ObservableRangeCollection<string> FamilyAndTypeColumns { get; set; } = new();

    public ObservableRangeCollection<string> AssigneeColumns { get; set; } = new();

    public ObservableRangeCollection<ViewModel> ImportSettings { get; set; } = new();
    public ObservableRangeCollection<ViewModel> DisplaySettings { get; set; } = new();

    public ObservableRangeCollection<StatusModelView> StatusesModels { get; set; } = new();

    #endregion

    /// <summary>
    /// Only the commands are bound here; the lists are filled later by Init.
    /// </summary>
    public SettingsViewModel()
    {
        SaveCommand = new DelegateCommand(Save);
        CancelCommand = new DelegateCommand(Cancel);
        Settings.LoadSettings();
    }

    /// <summary>
    /// Loads nothing until the view exists and is visible, so a call made before the view is shown
    /// leaves the lists empty.
    /// </summary>
    public override void Init(AbsCore model)
    {
        if (UiView == null) return;
        if (!UiView.IsVisible) return;
        LoadFamilyAndTypes();
        LoadImportSettings();
        LoadCustomStatus();
       
    }

    /// <summary>
    /// Uses the shared StatusesViewModel instance with this view model as its parent; the default
    /// completed status is deserialized from the JSON kept in Settings.Instance.CompletedStatus.
    /// </summary>
    public void LoadCustomStatus()
    {
        StatusesContext = StatusesViewModel.Instance;
        StatusesContext.ParentModelView = this;
        var defaultCompleteStatus =
            Settings.Instance.CompletedStatus.JDeserialize<StatusModel>();
        StatusesContext.SetDefaultCompleted(defaultCompleteStatus);
    }

    private void LoadImportSettings()
    {
        Platform_LoadImportSettings();
    }

    /// <summary>
    /// Takes the issue summary from the first view in the main page's view stack. With no selected
    /// PDF, each list gets one placeholder entry, which is also selected.
    /// </summary>
    private async void LoadFamilyAndTypes()
    {
        var issueSumVm =
            Mvvm.Views.MainPage.Instance.ViewModel.ViewStack.First().DataContext as IssueSummaryViewModel;

        if (issueSumVm?.SelectedPdf == null)
        {
            AssigneeColumns.Add("Assignee");
            FamilyAndTypeColumns.Add("MelbeNix Insert");
            SelectedAssignee = AssigneeColumns.First();
            SelectedFamilyAndTypeColumn = FamilyAndTypeColumns.First();
            return;
        }
        // Both lists get the PDF's custom column names in sorted order. Each selection is the
        // stored setting when that name is present, otherwise the first name, or null when there
        // are no columns.
        await AssigneeColumns.AddItems(
            issueSumVm.SelectedPdf!.CustomColumnNames.OrderBy(
                (o) => o), Token);

        SelectedAssignee =
            AssigneeColumns.FirstOrDefault(o => o == Settings.Instance.Assignee) ?? AssigneeColumns.FirstOrDefault();


        await FamilyAndTypeColumns.AddItems(
            issueSumVm.SelectedPdf!.CustomColumnNames.OrderBy(
                (o) => o), Token);

        SelectedFamilyAndTypeColumn =
            FamilyAndTypeColumns.FirstOrDefault(o => o == Settings.Instance.FamilyandType) ??
                FamilyAndTypeColumns.FirstOrDefault();
       
    }

    #region Statuses

    public void SetState(StatusModel statusModel)
    {
        try
        {
            // Closes the status button and updates the shared selection; any error is logged
            // rather than thrown.
            StatusesViewModel.Instance.IsStatusButtonOpened = false;
            StatusesViewModel.Instance.UpdateSelection(statusModel);
        }
        catch (Exception e)
        {
            Log.LogException(e, Severity.Critical, "Error SetState", DebugLog.Release);
        }
    }

    #endregion

    #region Update Settings

    /// <summary>
    /// Copies the UI choices into Settings.Instance and stores the completed status as JSON after
    /// making the selected status the default. The platform values are applied next, and the
    /// settings are saved once at the end.
    /// </summary>
    public void UpdateSettings()
    {
        Settings.Instance.Assignee = SelectedAssignee;
        Settings.Instance.FamilyandType = SelectedFamilyAndTypeColumn;
        StatusesContext.SetDefaultCompleted(StatusesViewModel.Instance.SelectedStatusModel);
        Settings.Instance.CompletedStatus =
            StatusesViewModel.Instance.DefaultCompleted.JSerialize();

        Platform_UpdateSettings();
        Settings.Instance.SaveSettings();
    }

    #endregion

    public string SelectedFamilyAndTypeColumn
    {
        get => GetValue<string>();
        set => SetValue(value);
    }

    public string SelectedAssignee { get => GetValue<string>(); set => SetValue(value); }

    public bool SaveRequested { get; set; }

    public ICommand SaveCommand
    {
        get => GetValue<ICommand>("Save");
        set => SetValue(value, "Save");
    }

    public void Save()
    {
        try
        {
            // Set before going back because MainPageViewModel.GoBack reads it to decide whether to
            // reload the issue summary.
            SaveRequested = true;
            UpdateSettings();
            GetParentViewModel<MainPageViewModel>().GoBack();
        }
        catch (Exception ex)
        {
            Log.LogException(ex, Severity.Critical, "Error {Save}", DebugLog.Release);
        }
    }

    public ICommand CancelCommand
    {
        get => GetValue<ICommand>("Cancel");
        set => SetValue(value, "Cancel");
    }

    /// <summary>
    /// Goes back without touching Settings.Instance, so no reload follows unless SaveRequested was
    /// already set.
    /// </summary>
    public void Cancel()
    {
        try
        {
            GetParentViewModel<MainPageViewModel>().GoBack();
        }
        catch (Exception ex)
        {
            Log.LogException(ex, Severity.Critical, "Error {Cancel}", DebugLog.Release);
        }
    }
}
