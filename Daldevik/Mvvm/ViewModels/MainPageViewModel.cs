/*
 * Drives the main window: it runs the project lifecycle of creating, opening, saving and closing a
 * project database, and keeps a stack of views with the issue summary as the main one. OpenFile
 * points the shared Globals.DBManager at a project file and migrates its settings, then LoadViews
 * shows the issue summary. SaveAs and ClearCurrentView close that connection before the file is
 * copied or the temp folders are cleaned, and then reopen or drop it. AddView pushes the current
 * view so GoBack can pop it, and GoBack reloads the summary when a settings view closed with a
 * save.
 */
using Daldevik.Acad.Core.ACAD;
using Daldevik.Core.Mvvm.Models;
using Daldevik.Core.Mvvm.ViewModels;
using Daldevik.Core.Mvvm.Views;
using Daldevik.Core.Mvvm.Views.Component;
using Daldevik.Mvvm.ViewModels;
using Daldevik.Utility;
using Daldevik.Utility.Extensions;
using Daldevik.Utility.Mvvm.ModelViews;
using Daldevik.Utility.Mvvm.ViewModels;
using Microsoft.VisualStudio.PlatformUI;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Daldevik.Mvvm.ViewModels;

public class MainPageViewModel : ViewModel
{
    /// <summary>
    /// Set while the save prompt in AskForSavingCurrentView is open; a nested call made during that
    /// time returns false instead of prompting again.
    /// </summary>
    private bool askingUser;

    private void Platform_SaveProject(string newPath)
    {
    }

    /// <summary>
    /// Revit and the standalone app use the Windows user name.
    /// </summary>
    private string Platform_GetUsername()
    {
        switch (Globals.PlatformType)
        {
            case Platform.ACAD: return Platform_GetUsername_Acad();
            default: return Environment.UserName;
        }
    }

    private string Platform_GetUsername_Acad()
    {
        // Creates an ACADManager only to read the user name, and calls Clean on it before
        // returning.
        var acadManager = new ACADManager(null);
        var username = acadManager.GetAdUsername();
        acadManager.Clean();
        return username;
    }

    public bool IsTempProject = true;

    /// <summary>
    /// Binds each stored command property to its handler; OpenProjectCommand is not set here.
    /// </summary>
    public MainPageViewModel(FrameworkElement uc) : base(uc)
    {
        SaveCommand = new DelegateCommand<object>(Save);
        AboutCommand = new DelegateCommand(About);
        NewProjectCommand = new DelegateCommand(NewProject);
        ShowSettingsCommand = new DelegateCommand(ShowSettings);
        SendMailCommand = new DelegateCommand(SendMail);
    }

    public double Width { get => GetValue<double>(); set => SetValue(value); }

    #region SendMail

    /// <summary>
    /// Command values are stored under a fixed key rather than the property name, so the getter and
    /// setter must use the same key.
    /// </summary>
    public ICommand SendMailCommand
    {
        get => GetValue<ICommand>("SendMail");
        set => SetValue(value, "SendMail");
    }

    public void SendMail()
    {
        try
        {
            // The message is only built to be turned into a URL by MailTo.ToUrl, which
            // Process.Start then opens; nothing is sent from this method itself.
            var message = new MailMessage
            {
                Subject = $"Feedback on Daldevik",
                To = { "support@feedback.example" }
            };
            var mailBody = new StringWriter();
            mailBody.WriteLine("");
            message.Body = mailBody.ToString();
            System.Diagnostics.Process.Start(MailTo.ToUrl(message));
        }
        catch (Exception ex)
        {
            // Any exception is logged and swallowed, so the command does not throw into the UI.
            Log.LogException(ex, Severity.Critical, "Error {SendMail}", DebugLog.Release);
        }
    }

    #endregion

    /// <summary>
    /// Recomputed on every read; on ACAD each read creates and cleans an ACADManager.
    /// </summary>
    public string CurrentUser
    {
        get
        {
            return Platform_GetUsername();
        }
    }

    #region Save

    public ICommand SaveCommand
    {
        get => GetValue<ICommand>("Save");
        set => SetValue(value, "Save");
    }

    public void Save(object saveAsParameter)
    {
        try
        {
            var newFile = false;
            // The parameter's text is parsed by BooleanConverter, so "True" selects Save As and
            // "false" a plain save, while a null parameter also means a plain save. Text that is
            // not a boolean throws and is logged by the catch below.
            if (saveAsParameter != null)
                newFile = (bool)new BooleanConverter()
                    .ConvertFromString(saveAsParameter.ToString()!)!;
            SaveAs(newFile);
        }
        catch (Exception ex)
        {
            Log.LogException(ex, Severity.Critical, "Error {Save}", DebugLog.Release);
        }
    }

    #region SaveAs

    /// <summary>
    /// Returns true only when the project was written and the connection reopened at the saved
    /// path; every early exit and any exception return false.
    /// </summary>
    public bool SaveAs(bool newFile)
    {
        var saveFileDialog = new System.Windows.Forms.SaveFileDialog();
        try
        {
            if (!CheckLicense(false)) return false;

            // The cast expects the issue summary to be the current view; any other view throws,
            // the catch logs it and false is returned.
            var sumView = (IssueSummaryView)CurrentView;
            //avoid exception here, no pdf is shown
            if (sumView.ViewModel.CheckIsBusy()) return false;
            // With no PDFs loaded there is nothing to save, so the call ends here.
            if (!sumView.ViewModel.PdfDocs.Any()) return false;

            //do settings here, get settings from the dialog if it is newFile
            var newPath = "";
            var currPath = Globals.DBManager.GetDbPath();
            // A plain save becomes Save As when the database file name is exactly Untitled or the
            // summary marks the project as temporary.
            newFile = newFile || Path.GetFileName(currPath) == "Untitled" || IssueSummaryContext.IsTempProject;

            // Runs before the file copy below, so whatever it writes to the current database is
            // carried into the new file.
            sumView.ViewModel.Save();

            if (newFile)
            {
                //SaveAs btn clicked
                DialogSettings(saveFileDialog, "Save Project File", FileExtension.mx.GetDescription());

                // Loops until the user picks a path that does not exist, or one whose existing
                // file could be deleted. Cancelling, or choosing the file that is already open,
                // returns false without saving.
                while (true)
                {
                    if (saveFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return false;

                    //save as clicked
                    newPath = saveFileDialog.FileName;
                    if (newPath.Equals(currPath)) return false;

                    // An existing target is deleted first because File.Copy without an overwrite
                    // flag throws when the destination exists; if the file is locked, the user is
                    // warned and the dialog opens again.
                    if (File.Exists(saveFileDialog.FileName))
                        try
                        {
                            File.Delete(saveFileDialog.FileName);
                            break;
                        }
                        catch (Exception ex)
                        {
                            AlertUser("Error Saving File", "File was not saved, it is in use by another process.");
                            Log.LogException(ex);
                        }
                    else
                        break;
                }

                File.Copy(currPath, newPath);
            }
            else
            {
                newPath = currPath;
            }

            // Closes the current connection so SetupConnection can open the saved file; for a
            // plain save that is the same path.
            Globals.DBManager!.Dispose();

            Platform_SaveProject(newPath);

            Globals.DBManager.SetupConnection(newPath);
            sumView.ViewModel.SetStatusNote("Project Saved");
            sumView.ViewModel.ToolTip = newPath;
            sumView.ViewModel.Title = Path.GetFileName(newPath);
            // StoreRecentPath records newPath in the settings, and its returned entry is passed to
            // the summary's recent-project list.
            var proj = Settings.Instance.StoreRecentPath(newPath);
            IssueSummaryContext.AddRecentProject(proj);
            sumView.ViewModel.IsTempProject = false;
            return true;
        }

        catch (Exception ex)
        {
            Log.LogException(ex, Severity.Critical, "Undefined Exception", DebugLog.Release);
        }
        finally
        {
            // Disposes the dialog on every exit path, including the early returns inside the loop.
            saveFileDialog.Dispose();
        }

        return false;
    }

    #endregion

    #endregion

    #region NewProject

    public ICommand NewProjectCommand
    {
        get => GetValue<ICommand>("NewProject");
        set => SetValue(value, "NewProject");
    }

    /// <summary>
    /// Being async void, callers cannot await it, so exceptions are caught here. A new project is a
    /// fresh temporary path from FileUtility.GetTempFile, opened like any other file once the
    /// current project has been cleared; the user may cancel that step.
    /// </summary>
    public async void NewProject()
    {
        try
        {
            if (!CheckLicense()) return;
            if (!await ClearCurrentView()) return;

            // Clears the static LastSortViewModel so it does not carry over from the previous
            // project.
            IssueControlViewModel.LastSortViewModel = null;
            var path = FileUtility.GetTempFile(Folders.Projects, FileExtension.mx);
            OpenFile(path);
        }
        catch (Exception ex)
        {
            Log.LogException(ex, Severity.Critical, "Error {NewProject}", DebugLog.Release);
        }
    }

    #endregion

    #region Clear

    /// <summary>
    /// Returns the answer of AskForSavingCurrentView. The summary is reset, the database closed and
    /// the temp folders cleaned only when that answer is true.
    /// </summary>
    public async Task<bool> ClearCurrentView(bool cancelOption = true)
    {
        var result = AskForSavingCurrentView(cancelOption);
        if (result && CurrentView is IssueSummaryView issueSummaryView)
        {
            issueSummaryView.ViewModel.SetStatusNote("");
            issueSummaryView.ViewModel.GoBack();
            issueSummaryView.ViewModel.SoftClear();
            // Awaiting the delay yields to the dispatcher for 100 ms before the database is
            // disposed.
            await Task.Delay(100);
            Globals.DBManager!.Dispose();
            // Temp folders are cleaned only after Dispose, because the current project file may be
            // a temporary file inside them.
            Daldevik.Utility.FileUtility.CleanTempFolders();

            issueSummaryView.ViewModel.CurrentView = null;
        }

        // Runs whether or not the user cancelled: a collection, then the pending finalizers, then
        // a second collection of what those finalizers released.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();

        return result;
    }

    #endregion

    /// <summary>
    /// Returns true when the caller may discard the current project: no project loaded, no issues,
    /// no database, a path without "temp", a No answer, or a Yes followed by a successful save.
    /// Returns false on Cancel, Close, a failed save, or while a prompt is already open.
    /// </summary>
    public bool AskForSavingCurrentView(bool cancelOption = true)
    {
        if (askingUser) return false;

        var result = true;
        var flView = CurrentView as IssueSummaryView;
        //avoid clear action if no project is loaded
        if (flView?.ViewModel.CurrentView == null) return true;
        if (flView != null)
        {
            askingUser = true;
            //if no issues there is no need to ask the user
            if (flView.ViewModel.CurrentView?.DataContext is not IssueControlViewModel issueControlViewModel)
                issueControlViewModel = flView.ViewModel.ViewStack.First().DataContext as IssueControlViewModel;
            if (issueControlViewModel!.Children.Any() && Globals.DBManager != null)
            {
                var dbPath = Globals.DBManager.GetDbPath();

                var answer = ViewButtons.OK;
                // The question is asked only for a database path containing "temp" in any letter
                // case, such as a file under a Temp folder. Any other path keeps the answer OK and
                // is cleared without asking.
                if (dbPath.Contains("temp", StringComparison.OrdinalIgnoreCase))
                {
                    var bottomBtns = ViewButtons.No | ViewButtons.Yes;
                    if (cancelOption)
                        bottomBtns |= ViewButtons.Cancel;

                    answer = AskUser("Save MelbeNix Project", "Do you want to save active MelbeNix project?",
                        bottomBtns, MessageIcon.Question);
                }

                switch (answer)
                {
                    case ViewButtons.OK:
                        result = true;
                        break;
                    case ViewButtons.Yes:
                        // Yes calls SaveAs(false), which may still show the Save As dialog; any
                        // false result, including cancelling that dialog, refuses the clear.
                        if (!SaveAs(false)) result = false;
                        break;
                    case ViewButtons.No:
                        break;
                    case ViewButtons.Cancel:
                    case ViewButtons.Close:
                    default:
                        result = false;
                        break;
                }
            }
            // Reset before returning so that later calls can prompt again.
            askingUser = false;
            if (!result)
                return false;
        }

        return true;
    }

    #region OpenProject

    /// <summary>
    /// The getter builds a new DelegateCommand on every read instead of storing one like the other
    /// commands.
    /// </summary>
    public ICommand OpenProjectCommand => new DelegateCommand(OpenProject);

    /// <summary>
    /// The file is chosen before the current project is cleared, so cancelling the dialog leaves
    /// the open project untouched; the dialog is disposed on both paths.
    /// </summary>
    public async void OpenProject()
    {
        if (!CheckLicense()) return;

        var openDia = new System.Windows.Forms.OpenFileDialog();
        DialogSettings(openDia, "Open Project File", FileExtension.mx.GetDescription());

        if (openDia.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
            if (!await ClearCurrentView())
            {
                openDia.Dispose();
                return;
            }
            var path = openDia.FileName;
            OpenFile(path);
        }

        openDia.Dispose();
    }

    /// <summary>
    /// Always replaces Globals.DBManager with a new SQLManager, even for a path that is then
    /// rejected, in which case the views are not loaded. Otherwise the path is connected and the
    /// tables for issues, PDF documents, pages and snapshots are set up before the settings are
    /// read.
    /// </summary>
    public async void OpenFile(string path)
    {
        SwitchesViewModel.Reset();
        Globals.DBManager = new Database.SQLManager();
        try
        {
            // The case-insensitive ending check accepts both "a.mx" and "a.MX"; any other path
            // returns with the new manager left unconnected.
            if (!path.EndsWith("mx", StringComparison.OrdinalIgnoreCase)) return;

            Globals.DBManager.SetupConnection(path);
            Globals.DBManager.SetupTables(typeof(Issue), typeof(PdfDocument), typeof(PdfPage), typeof(SnapShot));

            var currentSettings = Settings.LoadSettings();
            // Settings start from the application defaults. A project whose path lacks "Temp" (a
            // case-sensitive check here) and that has a Settings table overrides them with
            // GetModel<Settings>(1).
            if (!path.Contains("Temp") && Globals.DBManager.HasTable<Settings>())
                currentSettings = Globals.DBManager.GetModel<Settings>(1);
            Settings.Instance = currentSettings;
            // Upgrades one version at a time and saves after each step: settings at version 5 run
            // UpgradeToVersion(6) and then UpgradeToVersion(7), so a failure at 7 leaves version 6
            // stored. A version above 7 skips the loop.
            if (currentSettings.Version != 7)
                for (var i = currentSettings.Version;
                     i < 7;
                     i++)
                {
                    var newVersion = i + 1;
                    // A non-empty string returned by UpgradeToVersion means that upgrade step
                    // failed.
                    if (!string.IsNullOrEmpty(currentSettings.UpgradeToVersion(newVersion)))
                    {
                        AlertUser("Old Version",
                            "The loaded Project is of a later version of the current application, and couldn't be upgraded to the current version.\r\n" +
                            "Open Project Failed.");
                        // Returning here skips LoadViews and the recent-project entry, while the
                        // new connection stays open.
                        return;
                    }

                    currentSettings.Version = newVersion;
                    currentSettings.SaveSettings();
                }
        }
        catch (Exception ex)
        {
            // On failure the error is shown, the new connection is closed, and NewProject opens a
            // fresh temporary project; NewProject checks the license and may ask the user to save.
            ShowException(ex, "Error", "Error Opening Project File");
            Globals.DBManager!.Dispose();
            Log.LogException(ex);
            NewProject();
            return;
        }
        LoadViews();
        var recentProject = Settings.Instance.StoreRecentPath(path);
        // StoreRecentPath may return null, in which case the summary's recent list is left
        // unchanged.
        if (recentProject != null)
            IssueSummaryContext.AddRecentProject(recentProject);
    }

    #endregion

    public ICommand ShowSettingsCommand
    {
        get => GetValue<ICommand>("ShowSettings");
        set => SetValue(value, "ShowSettings");
    }

    public void ShowSettings()
    {
        try
        {
            // Settings open only once a PDF is selected in the summary; the settings view is
            // pushed onto the view stack, and GoBack returns from it.
            if (IssueSummaryContext?.SelectedPdf == null) return;
            var view = new Views.SettingsView();
            view.ViewModel.SetParentViewModel(this);
            AddView(view);
        }
        catch (Exception ex)
        {
            Log.LogException(ex, Severity.Critical, "Error {ShowSettings}", DebugLog.Release);
        }
    }

    /// <summary>
    /// Called by SettingsViewModel.Save and Cancel. The view being left is captured before the pop;
    /// when it is a settings view, the method waits 100 ms, reloads the summary if Save was
    /// pressed, and then cleans the settings view model.
    /// </summary>
    public override async void GoBack()
    {
        if (ViewStack.Count > 0)
        {
            var settingsView = CurrentView as Views.SettingsView;

            var view = ViewStack.Pop();
            CurrentView = view;
            await Task.Delay(100);
            if (settingsView != null)
            {
                if (settingsView.ViewModel.SaveRequested)
                    await IssueSummaryContext.Reload();
                settingsView?.ViewModel.Clean();
            }
        }
    }

    /// <summary>
    /// Pairs with GoBack: the current view is pushed so GoBack can restore it.
    /// </summary>
    public override void AddView(FrameworkElement view)
    {
        ViewStack.Push(CurrentView);
        CurrentView = view;
    }

    public IssueSummaryView IssueSummaryInstance { get; set; }
    public IssueSummaryViewModel IssueSummaryContext { get; set; }

    /// <summary>
    /// Reuses the existing summary view model after a SoftClear, and creates one with a new
    /// IssueSummaryView only the first time. PDFs are loaded only when CheckLicense(true) passes.
    /// </summary>
    public void LoadViews()
    {
        if (IssueSummaryContext != null)
        {
            IssueSummaryContext.SoftClear();
        }

        IssueSummaryContext ??= new IssueSummaryViewModel(new IssueSummaryView());
        CurrentView = IssueSummaryContext.UiView;
        IssueSummaryContext.ParentViewModel = this;
        IssueSummaryContext.Initialize();
        if (CheckLicense(true))
            IssueSummaryContext.LoadPDFDocuments();
    }

    /// <summary>
    /// Opens a fresh temporary project, except on ACAD when the process was started with exactly
    /// one argument that names an existing .mx file; that file is opened instead. args[0] is the
    /// executable, hence the length of 2.
    /// </summary>
    internal void LoadDefaults()
    {
        try
        {
            var path = FileUtility.GetTempFile(Folders.Projects, FileExtension.mx);
            if (Globals.PlatformType == Platform.ACAD)
            {
               
                var args = Environment.GetCommandLineArgs();
                if (args.Length == 2)
                {
                    var arg = args[1];
                    if (File.Exists(arg) && arg.EndsWith(".mx"))
                        path = arg;
                }
            }

            OpenFile(path);
        }
        catch (Exception e)
        {
            // If anything above throws, a new temporary path is opened instead.
            var path = FileUtility.GetTempFile(Folders.Projects, FileExtension.mx);
            OpenFile(path);
        }
    }

    #region About

    public ICommand AboutCommand
    {
        get => GetValue<ICommand>("About");
        set => SetValue(value, "About");
    }

    public void About()
    {
        try
        {
            var aboutView = new Views.WinAboutView();
            aboutView.ShowDialog();
        }
        catch (Exception ex)
        {
            Log.LogException(ex, Severity.Critical, "Error {About}", DebugLog.Release);
        }
    }

    #endregion

    /// <summary>
    /// Cancels the current token before clearing the views, then installs a new token so that later
    /// work on this view model gets a token that is not cancelled.
    /// </summary>
    public override void Clean()
    {
        base.Clean();
        Token.Cancel();
        ClearViews();
        Token = new CancellationTokenSource();
    }

    /// <summary>
    /// Cleans and pops every view model on the stack, then cleans the current view's view model
    /// read as an IssueSummaryView. With no current view the stack is left as it is.
    /// </summary>
    private void ClearViews()
    {
        if (CurrentView != null)
        {
            while (ViewStack.Any())
                (ViewStack.Pop().DataContext as ViewModel).Clean();
            (CurrentView as IssueSummaryView).ViewModel.Clean();
        }

        CurrentView = null;
    }
}
