namespace Daldevik.Core.Mvvm.Models
{
	using Daldevik.Core.Mvvm.ViewModels;
	using Daldevik.Utility;
	using Daldevik.Utility.Extensions;
	using Daldevik.Utility.Mvvm;

	using Newtonsoft.Json;

	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Filter choices stored as JSON per platform in Settings.FilterDic. Version is always written
	/// as 2 on save.
	/// </summary>
	[JsonObject]
	public class FilterSettings
	{
		public string Description { get; set; }
		public List<StatusModel> StatusModels { get; set; } = new();
		public List<Core.Mvvm.Models.IssueTypeEnum> IssueTypes { get; set; } = new();
		public string SheetName { get; set; }
		public bool? OnlyProjectsheets { get; set; }
		public bool ShowHighLights { get; set; } = true;
		public string Assignee { get; set; }

		public int Version { get; set; }
		const int SETTINGSVERSION = 2;

		[Obsolete("This is obsoleted and kept for upgrading")]
		public List<StatusEnum> Status { get; set; } = new();

		public static FilterSettings Load()
		{
			try
			{
				// Exceptions are logged and null is returned, so callers must handle null. This
				// covers a missing key, bad JSON, or a failed upgrade.
				var filterSettings = JsonConvert.DeserializeObject<FilterSettings>(Settings.Instance.FilterDic[Globals.PlatformType]);
				// Any version other than 2 goes through the 1-to-2 upgrade, which then saves.
				if (filterSettings.Version != SETTINGSVERSION)
				{
					filterSettings.UpgradeFrom1To2();
				}
				return filterSettings;
			}
			catch (Exception ex)
			{
				Log.LogException(ex, Severity.Critical, "Undefined Exception", DebugLog.Release);
			}
			return null;
		}
		public static Dictionary<string, List<StatusModel>> SessionFilterDic { get; set; } = new();
		/// <summary>
		/// Turns the old enum statuses into copies of matching standard status models, checked in
		/// the filter. Other is dropped, and Marked, Unmarked and Cancelled all become a single
		/// Cancelled entry.
		/// </summary>
		void UpgradeFrom1To2()
		{
			// lets make sure old decisions do not get deleted
			if (Status.Any())
			{
				// Needs the shared StatusesViewModel to be loaded already. Index 0 is the standard
				// group.
				var StatusStatusModels = StatusesViewModel.Instance.StatusesModels[0].Statuses;
				for (int i = 0; i < Status.Count; i++)
				{
					var oldStatus = Status[i];
					if (oldStatus == StatusEnum.Other)
					{
						continue;
					}
					if ((oldStatus == StatusEnum.Marked || oldStatus == StatusEnum.Unmarked || oldStatus == StatusEnum.Cancelled))
					{
						oldStatus = StatusEnum.Cancelled;
						//make sure there is not already cancelled
						if (StatusModels.Any(o => o.Name == StatusEnum.Cancelled.ToString()))
						{
							continue;
						}
					}


					foreach (var defaultStatus in StatusStatusModels)
					{
						if (oldStatus.ToString().EQ(defaultStatus.Name))
						{
							var newStatusModel = defaultStatus.Clone();
							newStatusModel.FilterChecked = true;
							StatusModels.Add(newStatusModel);
							break;
						}
					}
				}
			}
			Save();
		}

		internal void Save()
		{
			Version = SETTINGSVERSION;
			var jsonString = JsonConvert.SerializeObject(this);
			Settings.Instance.FilterDic[Globals.PlatformType] = jsonString;
			Settings.Instance.SaveSettings();
		}

		/// <summary>
		/// Keeps per-PDF filter statuses for this session only; they are not saved. The list
		/// reference is stored, so later changes by the caller show up here.
		/// </summary>
		internal static void StoreSession(string selectedPdf, List<StatusModel> statusModels)
		{
			List<StatusModel> checkExist;
			if (!SessionFilterDic.TryGetValue(selectedPdf, out checkExist))
			{
				SessionFilterDic.Add(selectedPdf, new List<StatusModel>());
			}

			SessionFilterDic[selectedPdf] = statusModels;
		}

		/// <summary>
		/// Returns null when no filter has been stored for that PDF.
		/// </summary>
		internal static List<Core.Mvvm.Models.StatusModel> LoadStoreSession(string selectedPdf)
		{
			List<StatusModel> checkExist;
			if (SessionFilterDic.TryGetValue(selectedPdf, out checkExist))
			{
				return SessionFilterDic[selectedPdf];
			}

			return null;
		}
	}
}
