/*
 * Builds and tracks the status choices offered for issues. LoadCustomStatus rebuilds
 * StatusCollection, a map from group key to statuses, from the built-in standard and migration
 * groups plus the PDF document's state groups. It then wraps each group in a StatusModelView for
 * StatusesModels and applies the saved completed status. UpdateSelection marks one status and its
 * group selected, and SetState does that and forwards the status to the parent. Clone gives that
 * parent a deep copy of the groups with nothing selected.
 */
namespace Daldevik.Core.Mvvm.ViewModels
{
	using Daldevik.Core.Mvvm.Models;
	using Daldevik.Core.Mvvm.ModelViews;
	using Daldevik.Utility.Extensions;
	using Daldevik.Utility.Mvvm;
	using Daldevik.Utility.Mvvm.ModelViews;

	using MelbeNix.Licensing;

	using Microsoft.VisualStudio.PlatformUI;

	using PDFLib;

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Linq.Expressions;
	using System.Text;
	using System.Windows;
	using System.Windows.Input;

	using Encoding = System.Text.Encoding;

	public class StatusesViewModel : Utility.Mvvm.ViewModels.ViewModel
	{
		public static StatusesViewModel Instance { get; set; }
		static StatusesViewModel()
		{
			Instance = new StatusesViewModel();
		}

		public StatusesViewModel Clone(IStatutable parentController)
		{
			var instance = new StatusesViewModel();
			// The parent may be either a ViewModel or a ModelView; SetState later casts it back to
			// IStatutable.
			instance.ParentModelView = parentController as Utility.Mvvm.ViewModels.ViewModel;
			if (instance.ParentModelView == null) instance.ParentModelView = parentController as Utility.Mvvm.ModelViews.ModelView;

			// The JSON round trip makes the clone's groups and statuses separate objects; the loop
			// then links each status to its new group and clears all selection.
			instance.StatusesModels = StatusesModels.JSerialize().JDeserialize<ObservableRangeCollection<StatusModelView>>();
			foreach (var stateGroup in instance.StatusesModels)
			{
				stateGroup.Statuses.ForEach(o =>
				{
					o.ParentGroup = stateGroup;
					o.IsSelected = false;
				});
				stateGroup.Selected = false;
			}
			return instance;
		}
		public ICommand SetStateCommand
		{
			get
			{
				return new DelegateCommand<StatusModel>(SetState,
					(s) =>
					{
						return true;
					});
			}
		}
		public void SetState(StatusModel selectedStatus)
		{
			UpdateSelection(selectedStatus);
			(ParentModelView as IStatutable).SetState(selectedStatus);
		}

		public StatusModel DefaultCompleted { get => GetValue<StatusModel>(); set => SetValue(value); }
		public StatusModel SelectedStatusModel { get => GetValue<StatusModel>(); set => SetValue(value); }

		public void UpdateSelection(StatusModel selectedStatusModel)
		{
			// Every status is reset, so only statuses equal to the given one stay selected.
			// SelectedStatusModel ends as the last match and keeps its old value when nothing
			// matches.
			foreach (var group in StatusesModels)
			{
				group.Selected = false;
				foreach (var status in group.Statuses)
				{
					status.IsSelected = status.Equals(selectedStatusModel);
					if (status.IsSelected)
					{
						group.Selected = true;
						SelectedStatusModel = status;
					}
				}
			}
		}
		public StatusModel Get(string groupedName, string name)
		{
			// Throws KeyNotFoundException for an unknown group key; returns null when no status in
			// the group has that name.
			foreach (var iaState in StatusCollection[groupedName])
			{
				if (iaState.Name == name) return iaState;
			}
			return null;
		}
		public void SetDefaultCompleted(StatusModel completedStateModel)
		{
			// Seeds the selection with the standard Completed status, so SelectedStatusModel is
			// not null when the given status matches nothing; this must run before
			// UpdateSelection.
			SelectedStatusModel = fallbackCompleted;
			UpdateSelection(completedStateModel);
			SelectedStatusModel.IsSelected = true;
			DefaultCompleted = SelectedStatusModel;
		}

		public Dictionary<string, List<StatusModel>>
			StatusCollection
		{
			get; set;
		}

		public ObservableRangeCollection<StatusModelView> StatusesModels { get; set; } = new ObservableRangeCollection<StatusModelView>();

		public bool IsStatusButtonOpened
		{
			get => GetValue<bool>();
			set => SetValue(value);
		}

		public void LoadCustomStatus(PDFDocumentNET pdfDoc)
		{
			// Each load starts fresh, dropping statuses from a previously loaded document.
			StatusCollection = new();
			StatusesModels = new();
			AddDefaultStatuses();

			var stateGroupCount = pdfDoc.stateGroupBSICount();
			for(int i = 0; i < stateGroupCount; i++)
			{
				var groupKey = pdfDoc.stateGroupBSIID(i);
				if(!StatusCollection.ContainsKey(groupKey))
				{
					StatusCollection.Add(groupKey, new List<StatusModel>());
				}
				var ss = pdfDoc.stateBSICount(i);
				for(int j = 0; j < ss; j++)
				{
					var level = pdfDoc.stateBSILevel(i, j);
					// Statuses are matched by Level within a group. A document entry whose level
					// already exists overwrites that status, including a standard one when the
					// group key is StandardTypeId.
					var status = StatusCollection[groupKey].FirstOrDefault(o => o.Level == level);
					if(status == null) {
						status = new StatusModel();
						StatusCollection[groupKey].Add(status);
					}
					status.Level = level;
					status.Name = pdfDoc.stateBSIName(i, j);
					// An empty name falls back to the level text.
					if(status.Name == "") {
						status.Name = status.Level;
					}
					uint c = 0xFFFFFF;
					pdfDoc.stateBSIColor(i, j, ref c);
					// A returned 0 is replaced by white, as is an untouched value. The OLE colour
					// is then turned into hex, e.g. 0x0000FF becomes red.
					c = c == 0 ? 0xFFFFFF : c;
					status.Color = System.Drawing.ColorTranslator.FromOle((int)c).ToHex();
					
					status.Group = pdfDoc.stateGroupBSIName(i);
					status.GroupKey = groupKey;
				}
			}

			//Fill out the category with same groups
			foreach (var groupKey in StatusCollection.Keys)
			{
				var statusModels = StatusCollection[groupKey];
				var g = new StatusModelView();
				foreach(var m in statusModels)
				{
					m.ParentGroup = g;
					// The group takes its name from its statuses' Group, the last one winning.
					g.Name = m.Group;
					g.Statuses.Add(m);
				}
				StatusesModels.Add(g);
			}

			if (string.IsNullOrEmpty(Settings.Instance.CompletedStatus))
			{
				// Reads the shared Instance rather than this object and takes the first group's
				// status named Completed; First throws if there is none.
				Settings.Instance.CompletedStatus = Instance.StatusesModels[0].Statuses.First(o => o.Name == Core.Mvvm.Models.StatusEnum.Completed.ToString()).JSerialize();
			}
			// The saved status is a deserialized copy, so UpdateSelection finds its loaded
			// counterpart through Equals.
			SetDefaultCompleted(Settings.Instance.CompletedStatus.JDeserialize<StatusModel>());
		}
		/// <summary>
		/// Index 3 is Completed because AddDefaultStatuses adds Open, Accepted, Rejected, Completed
		/// and Cancelled in that order.
		/// </summary>
		StatusModel fallbackCompleted => StatusCollection[Daldevik.Core.Mvvm.Models.StatusModel.StandardTypeId][3];

		void AddDefaultStatuses()
		{
			StatusCollection.Add(StatusModel.StandardTypeId, new());
			StatusCollection[StatusModel.StandardTypeId].Add(StatusModel.UpgradeFromEnum(StatusEnum.Open));
			StatusCollection[StatusModel.StandardTypeId].Add(StatusModel.UpgradeFromEnum(StatusEnum.Accepted));
			StatusCollection[StatusModel.StandardTypeId].Add(StatusModel.UpgradeFromEnum(StatusEnum.Rejected));
			StatusCollection[StatusModel.StandardTypeId].Add(StatusModel.UpgradeFromEnum(StatusEnum.Completed));
			StatusCollection[StatusModel.StandardTypeId].Add(StatusModel.UpgradeFromEnum(StatusEnum.Cancelled));
			DefaultCompleted = fallbackCompleted;


			StatusCollection.Add(StatusModel.BlueBeamStandardTypeId, new());
			// These migration statuses carry a fully transparent colour and share the group name
			// Migration.
			StatusCollection[StatusModel.BlueBeamStandardTypeId].Add(new StatusModel() { Color = "#00FFFFFF", Name = "Not Confirmed", GroupKey = StatusModel.BlueBeamStandardTypeId, Group = "Migration", Level = "MigrationPending" });
			StatusCollection[StatusModel.BlueBeamStandardTypeId].Add(new StatusModel() { Color = "#00FFFFFF", Name = "Confirmed", GroupKey = StatusModel.BlueBeamStandardTypeId, Group = "Migration", Level = "MigrationConfirmed" });
			StatusCollection[StatusModel.BlueBeamStandardTypeId].Add(new StatusModel() { Color = "#00FFFFFF", Name = "None", GroupKey = StatusModel.BlueBeamStandardTypeId, Group = "Migration", Level = "MigrationNone" });
		}
	}
}
