/*
 * Keeps the user's settings as one JSON object in Settings.json and serves them through the static
 * Instance, which LoadSettings fills on first use and later calls reuse. LoadSettings reads the
 * file and accepts it only at Version 7, and it can swap in a per-project snapshot stored under
 * the selected PDF's source path. SaveSettings stamps Version 7, refreshes that snapshot from
 * Instance and writes the whole object back. StoreRecentPath keeps a per-platform recent-projects
 * list as a JSON string and saves at once. UpgradeToVersion backs up the database file and then
 * walks it up one version at a time by recursion.
 */
using Daldevik.Core.Mvvm.ViewModels;
using Daldevik.Database.Abstracts;
using Daldevik.Mvvm.ViewModels;
using Daldevik.Mvvm.Views;
using Daldevik.Utility;
using Daldevik.Utility.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Daldevik.Core.Mvvm.Models
{
    /// <summary>
    /// Json structured object representing all user-editable project settings
    /// </summary>
    [JsonObject]
    public class Settings : AbsCore
    {
        /// <summary>
        /// File path to user's local application settings
        /// </summary>
        public static string setPath = Path.Combine(FileUtility.GetApplicationSettingsFolder(), "Settings.json");

        #region FamilyType
        /// <summary>
        /// Starts with the same text as the FamilyType constant but can be changed and serialized,
        /// unlike the constant.
        /// </summary>
        public string FamilyandType { get; set; } = "MelbeNix Insert";
        public const string FamilyType = "MelbeNix Insert";
        public const string AssignedTo = "Assignee";
        #endregion

        /// <summary>
        /// User-friendly username
        /// </summary>
        public string Assignee { get; set; } = AssignedTo;

        /// <summary>
        /// Defaults to true for new settings and for files that omit it.
        /// </summary>
        public bool PDFMatcher { get; set; } = true;

        /// <summary>
        /// Global static instance of the application settings
        /// </summary>
        public static Settings Instance = null;

        /// <summary>
        /// LoadSettings overwrites this from ShowBackGroundDic for the current platform, so the
        /// dictionary is what persists per platform.
        /// </summary>
        public bool ShowBackGround { get; set; }
        public bool LookInSheetSets { get; set; }

        public bool SkipOuterBorder { get; set; }

        public bool SkipLabels { get; set; }

        public bool SkipReferencelines { get; set; }

        public bool SkipTextNotes { get; set; }
        /// <summary>
        /// Current zoom level associated with specific user projects
        /// </summary>
        public double ZoomScale { get; set; }

        /// <summary>
        /// What to mark as after completing an issue
        /// </summary>
        public string CompletedStatus { get; set; }

        /// <summary>
        /// Whether the background is shown, per platform
        /// </summary>
        public Dictionary<Platform, bool> ShowBackGroundDic { get; set; }

        /// <summary>
        /// Filtering storage of last open drop-down selections
        /// </summary>
        public Dictionary<Platform, string> FilterDic { get; set; }

        /// <summary>
        /// Sorting storage of last open drop-down selections
        /// </summary>
        public Dictionary<Platform, string> SortDic { get; set; }
        /// <summary>
        /// Dictionary to keep track of the state of the platform windows
        /// </summary>
        public Dictionary<Platform, bool> WindowStateDic { get; set; }

        /// <summary>
        /// Dictionary of paths to current user's Json stored projects 
        /// </summary>
        public Dictionary<Platform, string> ProjectsHistory { get; set; }

        /// <summary>
        /// Projects specific settings
        /// </summary>
        public Dictionary<string, string> ProjectSetting { get; set; }

        /// <summary>
        /// Json.NET calls this constructor when it deserializes, so any property missing from the
        /// file keeps the value LoadDefaults gives it.
        /// </summary>
        public Settings()
        {
            Name = "Default";
            LoadDefaults();
        }

        #region Instance Methods

        /// <summary>
        /// add a path to this users recent projects history
        /// </summary>
        /// <param name="path">path to store, cannot be null</param>
        public FlProject StoreRecentPath(string path)
        {
            // Any path containing the letters temp anywhere, in any case (such as a folder named
            // Temp), is not recorded, and null is returned.
            if (!path.Contains("temp", StringComparison.OrdinalIgnoreCase))
            {
                var currentProjects = new List<FlProject>();
                // The indexer needs an entry for the current platform; LoadDefaults adds one for
                // each of the three platforms.
                var temp = ProjectsHistory[Globals.PlatformType];
                // An empty string means no history yet for this platform, so the list starts
                // empty.
                if (!string.IsNullOrEmpty(temp))
                {
                    currentProjects = temp.JDeserialize<List<FlProject>>();
                }

                // A path that already matches under EQ is reused rather than added again, so it
                // ends up with only a newer time.
                FlProject item = currentProjects.FirstOrDefault(o => o.ProjectPath.EQ(path));

                if (item == null)
                {
                    item = new FlProject() { ProjectPath = path, };
                    currentProjects.Add(item);
                }

                item.ProjectTime = DateTime.Now;

                // The list is turned back into a string because history is stored per platform as
                // serialized text, then the whole settings file is written.
                temp = currentProjects.JSerialize();

                ProjectsHistory[Globals.PlatformType] = temp;
                SaveSettings();
                return item;
            }
            return null;
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Resets every dictionary on this object in memory only; nothing is saved here.
        /// </summary>
        private void LoadDefaults()
        {
            // Only the current platform's entry is true, so each host starts with its own window
            // state and background on and the others off.
            WindowStateDic = new Dictionary<Platform, bool>()
            {
                { Platform.SA, Globals.PlatformType == Platform.SA},
                { Platform.ACAD, Globals.PlatformType== Platform.ACAD},
                { Platform.REVIT, Globals.PlatformType== Platform.REVIT},
            };

            ShowBackGroundDic = new Dictionary<Platform, bool>()
            {
                { Platform.SA, Globals.PlatformType == Platform.SA},
                { Platform.ACAD, Globals.PlatformType== Platform.ACAD},
                { Platform.REVIT, Globals.PlatformType== Platform.REVIT},
            };

            FilterDic = new Dictionary<Platform, string>()
            {
                { Platform.ACAD, "{\"IssueTypes\":[2,4,8,16],\"Status\":[0,1,2,4,7],\"OnlyProjectSheets\":false,\"Assignee\":\"Show All\"}"},
                { Platform.REVIT, "{\"IssueTypes\":[2,4,8,16],\"Status\":[0,1,2,4,7],\"OnlyProjectSheets\":false,\"Assignee\":\"Show All\"}"},
                { Platform.SA, "{\"IssueTypes\":[2,4,8,16],\"Status\":[0,1,2,4,7],\"OnlyProjectSheets\":false,\"Assignee\":\"Show All\"}"},
            };
            SortDic = new Dictionary<Platform, string>()
            {
                { Platform.ACAD, "{\"ByName\":\"IssueNumber\",\"Direction\":1}"},
                { Platform.REVIT, "{\"ByName\":\"IssueNumber\",\"Direction\":1}"},
                { Platform.SA, "{\"ByName\":\"IssueNumber\",\"Direction\":1}"},
            };

            // Per-project snapshots start empty; SaveSettings fills them keyed by the selected
            // PDF's source path.
            ProjectSetting = new Dictionary<string, string>();

            ProjectsHistory = new Dictionary<Platform, string>();
            ProjectsHistory.Add(Platform.REVIT, string.Empty);
            ProjectsHistory.Add(Platform.ACAD, string.Empty);
            ProjectsHistory.Add(Platform.SA, string.Empty);
            // 7 is the version LoadSettings accepts and SaveSettings stamps, so fresh defaults
            // pass the version check.
            Version = 7;
            ZoomScale = 3;
        }

        /// <summary>
        /// Returns an empty string on success and an error message otherwise. For a database at
        /// Version 1 and newVersion 4, case 4 recurses into 3 and then 2, and the steps run 1 to 2,
        /// 2 to 3, 3 to 4. Version is read and never changed here, so every level tests against the
        /// starting version.
        /// </summary>
        public string UpgradeToVersion(int newVersion)
        {
            string path = DBManager.GetDbPath();
            // For a database file proj.db and newVersion 4 the backup is proj-V3.bak in the same
            // folder. Recursion then also writes proj-V2.bak and proj-V1.bak, all copies taken
            // before any step runs.
            string backup = Path.Combine(Path.GetDirectoryName(path),
                $"{Path.GetFileNameWithoutExtension(path)}-V{newVersion - 1}.bak");
            try
            {
                // The connection is closed so the file can be copied, and the copy overwrites an
                // older backup of the same name; a new manager then reopens the same path.
                DBManager.Dispose();
                File.Copy(path, backup, true);
                Globals.DBManager = new Database.SQLManager();
                DBManager.SetupConnection(path);
            }
            catch (Exception e)
            {
                Log.LogException(e, Severity.Critical,
                   $"Couldn't create a backup file for upgrading", DebugLog.Release);
                // A failed backup stops the whole chain before any step changes the database, and
                // the connection disposed above is opened again on the same file.
                Globals.DBManager = new Database.SQLManager();
                DBManager.SetupConnection(path);
                // A non-empty result makes the calling level skip its own step and pass this text
                // upward.
                return "Upgrade Failed";
            }

            string err = string.Empty;

            try
            {
                // Upgrades the DB one version at a time
                switch (newVersion)
                {
                    case 2:
                        if (Version < 1)
                        {
                            // If the lower levels fail, err is non-empty and this level's step is
                            // skipped.
                            err = UpgradeToVersion(newVersion - 1);
                        }
                        if (err == string.Empty)
                        {
                            UpgradeFromVersion1To2();
                        }
                        break;
                    case 3:
                        if (Version < 2)
                        {
                            err = UpgradeToVersion(newVersion - 1);
                        }
                        if (err == string.Empty)
                        {
                            UpgradeFromVersion2To3();
                        }
                        break;
                    case 4:
                        if (Version < 3)
                        {
                            err = UpgradeToVersion(newVersion - 1);
                        }
                        if (err == string.Empty)
                        {
                            UpgradeFromVersion3To4();
                        }
                        break;
                    case 5:
                        if (Version < 4)
                        {
                            err = UpgradeToVersion(newVersion - 1);
                        }
                        if (err == string.Empty)
                        {
                            UpgradeFromVersion4To5();
                        }
                        break;
                    case 6:
                        if (Version < 5)
                        {
                            err = UpgradeToVersion(newVersion - 1);
                        }
                        if (err == string.Empty)
                        {
                            UpgradeFromVersion5To6();
                        }
                        break;
                    case 7:
                        if (Version < 6)
                        {
                            err = UpgradeToVersion(newVersion - 1);
                        }
                        if (err == string.Empty)
                        {
                            UpgradeFromVersion6To7();
                        }
                        break;
                    // Versions outside 2 to 7 change nothing and return an empty string.
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                // Covers a failure in this level's own step; a failure inside a lower level is
                // caught there and arrives here as err instead.
                err = $"Couldn't upgrade Database to Version {newVersion}";
                Log.LogException(e, Severity.Critical,
                   err, DebugLog.Release);
            }

            return err;
        }

        /// <summary>
        /// Imports the recent projects from the old per-user settings file, then deletes that file
        /// </summary>
        private void ImportRecentProjects()
        {
            // The old file is named after the current user in the same settings folder as
            // Settings.json.
            string path = GetSettingsPath();

            if (File.Exists(path))
            {
                var content = File.ReadAllText(path);
                JObject jObject = JObject.Parse(content);
                // ProjectsJson holds the old recent-projects list as a JSON string inside the JSON
                // object.
                JToken jToken = jObject.SelectToken("ProjectsJson");

                if (jToken != null)
                {
                    string proj = jToken.Value<string>();
                    if (!string.IsNullOrEmpty(proj))
                    {
                        // Sorting newest first and then reversing stores the oldest project first,
                        // and StoreRecentPath stamps each with DateTime.Now, so the stored times
                        // follow the call order and the newest project gets the latest time.
                        var oldHistory = proj.JDeserialize<List<FlProject>>().OrderByDescending(o => o.ProjectTime).ToList();
                        oldHistory.Reverse();
                        foreach (var item in oldHistory)
                        {
                            // Only projects whose file still exists and whose path ends with the
                            // mx extension name are carried over.
                            if (File.Exists(item.ProjectPath))
                            {
                                if (item.ProjectPath.EndsWith(FileExtension.mx.ToString(), StringComparison.OrdinalIgnoreCase))
                                {
                                    StoreRecentPath(item.ProjectPath);
                                }
                            }
                        }
                    }
                }
                // The old file is deleted whether or not anything was imported, so the import
                // happens once; if reading or parsing throws first, the delete is not reached and
                // the file stays.
                File.Delete(path);
            }
        }

        /// <summary>
        /// Used to get the path of the backup copy of user settings that may have been overwritten via an update.
        /// </summary>
        /// <returns>string containing the file path</returns>
        [Obsolete("Used only to transfere old user settings to Settings.json")]
        public string GetSettingsPath()
        {
            // A view model is built with a null argument only to read CurrentUser for the file
            // name.
            var username = new MainPageViewModel(null).CurrentUser;
            return Path.Combine(FileUtility.GetApplicationSettingsFolder(), username + ".json");
        }

        /// <summary>
        /// Deleting Settings.json is what LoadSettings relies on to discard a file of another
        /// version; a failure is logged and not rethrown.
        /// </summary>
        private void UpgradeFromVersion6To7()
        {
            try
            {
                File.Delete(setPath);
            }
            catch (Exception e)
            {
                Log.LogException(e, Severity.Critical,
                   "Undefined Exception", DebugLog.Release);
            }
        }

        private void UpgradeFromVersion5To6()
        {
            //For upgrading from version 5
            foreach (PdfPage page in DBManager.GetModels<PdfPage>())
            {
                // Page numbers move down by one but never below zero: 5 becomes 4, 0 stays 0. Name
                // takes the value of Title.
                page.Number = page.Number != 0 ? page.Number - 1 : 0;
                page.Name = page.Title;
                page.Update();
            }

            foreach (Issue issue in DBManager.GetModels<Issue>())
            {
                // AnnotID is filled from the raw PathID column read by SQL for this issue's Id;
                // First throws if that query returns no row, and the catch in UpgradeToVersion
                // reports it.
                issue.AnnotID = DBManager.sq.QueryScalars<string>("Select PathID from Issue where Id=?", issue.Id).First();
                // The rectangle is reset to an empty Rect at the origin with zero size.
                issue.Rectangle = new System.Windows.Rect();
                issue.Update();
            }
            // Resets this object's settings in memory to the defaults; it does not save them.
            LoadDefaults();
        }

        private void UpgradeFromVersion4To5()
        {
            // Only the ACAD entry is replaced, and on Instance rather than on this object.
            var newFilter = "{\"Status\":[0,1,2,6],\"IssueTypes\":[1,2,5],\"OnlyProjectSheets\":false,\"FilterString\":\"([RowData.Row.OriginalModel.Status] = 'Open' OR [RowData.Row.OriginalModel.Status] = 'Accepted' OR [RowData.Row.OriginalModel.Status] = 'Rejected' OR [RowData.Row.OriginalModel.Status] = 'Other') AND ([RowData.Row.OriginalModel.IssueType] = 'PdfAnnotation' OR [RowData.Row.OriginalModel.IssueType] = 'PdfFamilyPlacement' OR [RowData.Row.OriginalModel.IssueType] = 'Draw' OR [RowData.Row.OriginalModel.IssueType] = 'UnKnow')\"}";
            Instance.FilterDic[Platform.ACAD] = newFilter;

            // Saves the Acad host's own Properties settings, not this Settings file.
            Daldevik.Acad.Properties.Settings.Default.Save();
        }

        private void UpgradeFromVersion3To4()
        {
            //For upgrading from version 3
            foreach (Issue issue in DBManager.GetModels<Issue>())
            {
                // Each issue is read once and remapped once, so mappings that chain do not cascade
                // in one run: Open becomes Other and stays Other, and Marked becomes Open.
                // Accepted keeps its value, and values not listed are left as they are, but every
                // issue is still updated.
                switch (issue.Status)
                {
                    case StatusEnum.Open:
                        issue.Status = StatusEnum.Other;
                        break;
                    case StatusEnum.Accepted:
                        issue.Status = StatusEnum.Accepted;
                        break;
                    case StatusEnum.Rejected:
                    case StatusEnum.Cancelled:
                        issue.Status = StatusEnum.Rejected;
                        break;
                    case StatusEnum.Completed:
                        issue.Status = StatusEnum.Unmarked;
                        break;
                    case StatusEnum.Unmarked:
                        issue.Status = StatusEnum.Marked;
                        break;
                    case StatusEnum.Marked:
                        issue.Status = StatusEnum.Open;
                        break;
                    case StatusEnum.Other:
                        issue.Status = StatusEnum.Rejected;
                        break;
                    default:
                        break;
                }
                issue.Update();
            }

        }

        private void UpgradeFromVersion2To3()
        {
            //For upgrading from version 2
            foreach (Issue issue in DBManager.GetModels<Issue>())
            {
                // The stored rectangle JSON is copied into the Revit field before ConvertFromDb
                // runs, so the value is kept there.
                issue.RevitRectangleJson = issue.RectangleJson;
                issue.ConvertFromDb();
                issue.Update();
            }
        }

        #region ToBeObsoleted

        /// <summary>
        /// These legacy properties are still read from old settings so the step from version 1 to 2
        /// can move them into a PdfDocument.
        /// </summary>
        [Obsolete("Used only for upgrading from version 0 and 1")]
        public string PDFDocumentPath { get; set; }
        [Obsolete("Used only for upgrading from version 0 and 1")]
        public byte[] PDFBinary { get; set; }

        private void UpgradeFromVersion1To2()
        {
            //For upgrading from version 1
            PdfDocument doc = new PdfDocument()
            {
                PdfBinary = PDFBinary,
                PDFDocumentPath = PDFDocumentPath
            };
            // The legacy binary and path are saved as one PdfDocument record before the issues are
            // changed.
            doc.Save();

            foreach (Issue issue in DBManager.GetModels<Issue>())
            {
                if (!string.IsNullOrEmpty(issue.RectangleJson))
                {
                    // Issues that had rectangle JSON lose both the general and the Revit rectangle
                    // text; issues without it are only converted and updated.
                    issue.RectangleJson = issue.RevitRectangleJson = string.Empty;
                }
                issue.ConvertFromDb();
                issue.Update();
            }

        }
        #endregion

        #endregion

        #region Static Methods

        /// <summary>
        /// Loads the settings from storage
        /// </summary>
        /// <returns>settings object; a new default one is created and saved if none could be loaded</returns>
        internal static Settings LoadSettings()
        {
            // Once Instance is set, later calls return the same object without reading the file
            // again.
            if (Instance == null)
            {
                if (File.Exists(setPath))
                {
                    try
                    {
                        Instance = JsonConvert.DeserializeObject<Settings>(File.ReadAllText(setPath));
                        // Any version other than 7 deletes the file and clears Instance, so the
                        // block below creates fresh defaults and saves them.
                        if (Instance.Version != 7)
                        {
                            Instance.UpgradeFromVersion6To7();
                            Instance = null;
                        }
                        else
                        {
                            // Throws if the dictionary has no entry for the current platform; the
                            // catch logs it as a warning.
                            Instance.ShowBackGround = Instance.ShowBackGroundDic[Globals.PlatformType];
                            // When a PDF is open, a snapshot saved under its source path replaces
                            // Instance entirely.
                            if(MainPage.Instance?.ViewModel?.IssueSummaryContext is IssueSummaryViewModel context)
                            {
                                if (context.SelectedPdf is PdfDocument doc)
                                {
                                    var key = doc.SourcePath;
                                    if (Instance.ProjectSetting.TryGetValue(key, out string val))
                                    {
                                        // The global zoom wins over the snapshot's: with 3 in the
                                        // file and 5 in the snapshot, Instance ends with 3.
                                        var zScale = Instance.ZoomScale;
                                        var set = JsonConvert.DeserializeObject<Settings>(val);
                                        if(set != null)
                                        {
                                            // The snapshot was saved with its own ProjectSetting
                                            // cleared, so the full table from the file is attached
                                            // to keep the other projects' snapshots.
                                            set.ProjectSetting = Instance.ProjectSetting;
                                        }
                                        // If the stored text yields null, the instance loaded from
                                        // the file is kept.
                                        Instance = set ?? Instance;
                                        Instance.ZoomScale = zScale;
                                    }
                                }
                            }
                        }
                        // Runs on every load, but it only imports while the old per-user file
                        // still exists.
                        Instance.ImportRecentProjects();
                    }
                    catch (Exception e)
                    {
                        // Only a warning is logged; if Instance was already assigned before the
                        // failure, that partly loaded object is kept, otherwise defaults are made
                        // below.
                        Log.LogException(e, Severity.Warning, "Couldn't parse Settings", DebugLog.Release);
                    }
                }
                if (Instance == null)
                {
                    // Defaults are written at once so the next start finds a Version 7 file.
                    Instance = new Settings();
                    Instance.SaveSettings();
                }
            }

            return Instance;
        }

        /// <summary>
        /// Serializes the settings to the settings file.
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                // Stamping 7 keeps LoadSettings from discarding this file on the next start.
                this.Version = 7;
                
                if (MainPage.Instance?.ViewModel?.IssueSummaryContext is IssueSummaryViewModel context)
                {
                    if (context.SelectedPdf is PdfDocument doc)
                    {
                        var key = doc.SourcePath;
                        if(!ProjectSetting.TryGetValue(key, out string val))
                        {
                            // Makes sure the selected PDF's key exists before its snapshot is
                            // written.
                            ProjectSetting.Add(key, string.Empty);
                        }
                        // The round trip through JSerialize and Json.NET gives a separate copy of
                        // Instance, not of this object, that can be changed without touching it.
                        var saveableSettings = JsonConvert.DeserializeObject<Settings>(Instance.JSerialize());
                        // Clearing the copy's table keeps each snapshot from holding every other
                        // project's snapshot inside it.
                        saveableSettings.ProjectSetting?.Clear();
                        ProjectSetting[key] = JsonConvert.SerializeObject(saveableSettings);
                    }
                }
                // The file holds the global settings and every project snapshot together; any
                // failure here is logged and not rethrown.
                string contents = JsonConvert.SerializeObject(this);
                System.IO.File.WriteAllText(setPath, contents);
            }
            catch (Exception e)
            {
                Log.LogException(e, Severity.Critical,
                   $"Unable to save settings", DebugLog.Release);

            }

        }

        #endregion
    }

}
