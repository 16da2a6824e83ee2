/*
 * Stores one filter configuration per platform as JSON in Settings.Instance.FilterDic, keyed by
 * Globals.PlatformType, and keeps a separate in-memory table of status lists per PDF for the
 * current session. Load reads the JSON and runs UpgradeFrom1To2 whenever the stored Version
 * differs from the current one. That upgrade turns the obsolete enum Status list into StatusModel
 * entries and ends with Save. Save stamps the current version, so the upgrade is not repeated on
 * the next Load.
 */
using Daldevik.Utility.Extensions;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using Daldevik.Utility;
using Daldevik.Utility.Mvvm;
using Daldevik.Core.Mvvm.ViewModels;
using Log = Daldevik.Utility.Log;

namespace Daldevik.Core.Mvvm.Models
{
    [JsonObject]
    public class FilterSettings
    {
        /// <summary>
        /// Load compares against this value, so JSON written without a Version field (read as 0)
        /// also goes through the upgrade.
        /// </summary>
        const int SETTINGSVERSION = 2;
        public string Description { get; set; }
        public string SheetName { get; set; }
        public bool? OnlyProjectsheets { get; set; }
        public List<IssueTypeEnum> IssueTypes { get; set; } = new List<IssueTypeEnum>();
        public List<StatusModel> StatusModels { get; set; } = new List<StatusModel>();

        [System.Obsolete("This is obsoleted and kept for upgrading")]
        public List<StatusEnum> Status { get; set; } = new List<StatusEnum>();
        public string Assignee { get; set; }
        public int Version { get; set; }
        public bool ShowHighLights { get; set; } = true;

        public FilterSettings()
        {
        }
        /// <summary>
        /// Static table from a PDF identifier to the status list stored for it. It is shared by
        /// every instance, and Json.NET skips static members, so Save never writes it.
        /// </summary>
        public static Dictionary<string, List<StatusModel>> SessionFilterDic { get; set; } = new Dictionary<string, List<StatusModel>>();
        /// <summary>
        /// Any exception, for example from a missing platform entry or unreadable JSON, is logged
        /// and null is returned, so callers must handle null.
        /// </summary>
        public static FilterSettings Load()
        {
            try
            {
                var serializedFilter = Settings.Instance.FilterDic[Globals.PlatformType];
                var newFilter = JsonConvert.DeserializeObject<FilterSettings>(serializedFilter);
                if (newFilter.Version != SETTINGSVERSION)
                {
                    newFilter.UpgradeFrom1To2();
                }

                return newFilter;
            }
            catch (System.Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Undefined Exception", DebugLog.Release);
            }

            return null;
        }

        /// <summary>
        /// Legacy values are matched with EQ against the names of the first status group's default
        /// models, and a clone of each match is added with FilterChecked set. Other is dropped.
        /// Marked, Unmarked and Cancelled collapse into one Cancelled entry: for [Marked,
        /// Unmarked], Marked adds Cancelled and Unmarked is skipped because a model named
        /// "Cancelled" now exists.
        /// </summary>
        private void UpgradeFrom1To2()
        {
            if (Status.Any())
            {
                // The default models come only from the first group in StatusesViewModel.
                ObservableRangeCollection<StatusModel> defStatus = StatusesViewModel.Instance.StatusesModels[0].Statuses;
                for (int i = 0; i < Status.Count; i++)
                {
                    StatusEnum statusEnum = Status[i];
                    if (statusEnum == StatusEnum.Other)
                    {
                        continue;
                    }
                    if (statusEnum == StatusEnum.Marked || statusEnum == StatusEnum.Unmarked || statusEnum == StatusEnum.Cancelled)
                    {
                        statusEnum = StatusEnum.Cancelled;
                        var any = StatusModels.Any(o => o.Name == StatusEnum.Cancelled.ToString());
                        if (any)
                        {
                            continue;
                        }
                    }

                    foreach (StatusModel model in defStatus)
                    {
                        if (statusEnum.ToString().EQ(model.Name))
                        {
                            // The clone, not the shared default model, is marked as checked and
                            // stored in the filter.
                            var dup = model.Clone();
                            dup.FilterChecked = true;
                            StatusModels.Add(dup);
                            break;
                        }
                    }
                }
            }
            // Runs even when Status is empty, so the current Version is written back and the
            // upgrade does not run again.
            Save();
        }

        internal void Save()
        {
            Version = SETTINGSVERSION;
            var filter = JsonConvert.SerializeObject(this);
            Settings.Instance.FilterDic[Globals.PlatformType] = filter;
            Settings.Instance.SaveSettings();
        }

        /// <summary>
        /// Replaces any earlier list for the PDF. The caller's list reference is stored as is, so
        /// later changes to it show through LoadStoreSession.
        /// </summary>
        internal static void StoreSession(string selectedPdf, List<StatusModel> statusModels)
        {
            if (!SessionFilterDic.TryGetValue(selectedPdf, out _))
            {
                SessionFilterDic.Add(selectedPdf, new List<StatusModel>());
            }

            SessionFilterDic[selectedPdf] = statusModels;
        }

        /// <summary>
        /// Returns null, not an empty list, when nothing was stored for the PDF.
        /// </summary>
        internal static List<StatusModel> LoadStoreSession(string selectedPdf)
        {
            if (SessionFilterDic.TryGetValue(selectedPdf, out _))
            {
                return SessionFilterDic[selectedPdf];
            }
            return null;
        }
    }
}
