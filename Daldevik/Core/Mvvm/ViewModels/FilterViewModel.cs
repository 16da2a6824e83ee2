/*
 * Holds the state of the issue filter panel as a list of FilterItemModelView children: an assignee
 * combo, sheet-name and description text boxes, and a "General" list of issue types plus two
 * toggles. The constructor builds these at fixed positions. Reload refills the assignee choices,
 * clones the shared status model and calls SetupConditions, which pushes stored FilterSettings and
 * per-PDF status check states into the controls. UpdateFilterConditions goes the other way: it
 * reads the controls back into SettingModel and stores the checked statuses under the selected
 * PDF's source path. Every filter is found by comparing its Name with the string constants below,
 * so these strings work as keys as well as captions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Daldevik.Core.Mvvm.Models;
using Daldevik.Core.Mvvm.ModelViews;
using Daldevik.Utility;
using Daldevik.Utility.Extensions;
using Daldevik.Utility.Mvvm;
using Daldevik.Utility.Mvvm.ModelViews;
using Daldevik.Utility.Mvvm.ViewModels;
using Microsoft.VisualStudio.PlatformUI;
using DelegateCommand = Microsoft.VisualStudio.PlatformUI.DelegateCommand;

namespace Daldevik.Core.Mvvm.ViewModels
{
    public class FilterViewModel : ViewModel, IStatutable
    {
        /// <summary>
        /// These strings are both the visible titles and the keys that SetupConditions,
        /// SetDefaultFilter and UpdateFilterConditions switch on, so changing one changes which
        /// control a stored value reaches.
        /// </summary>
        public const string SHEETNAME = "Sheet Name";
        public const string DESCRIPTION = "Description";
        public const string SHOWHIGHLIGHTS = "Show highlight markups";
        public const string SHEETProject = "Hide issues with unknown layout name";
        public const string MARKUPTYPE = "General";
        public const string STATUS = "Status";
        public const string ASSIGNEES = "Assignee";
        public const string SHOWALL = "Show All";
        public const string SHOWUNASSIGNED = "Show Unassigned";


        /// <summary>
        /// Kept after the first AddAssigneeFilter call so later calls refill this same combo
        /// instead of inserting a second assignee filter at index 0.
        /// </summary>
        private FilterItemModelView _assigneeFilter;


        /// <summary>
        /// Null until SetupConditions runs, and still null if FilterSettings.Load returns null;
        /// UpdateFilterConditions then creates a fresh instance.
        /// </summary>
        public FilterSettings SettingModel;

        /// <summary>
        /// Only forwards to AdditionalStatusFilters, whose body is empty here.
        /// </summary>
        private void Platform_AddStatusFilters(List<FilterItemModelView> filtersModels)
        {
            AdditionalStatusFilters(filtersModels);
        }




        /// <summary>
        /// Null until Reload assigns a clone. UpdateButtonTitle returns early while it is null, but
        /// SelectAll, SetupConditions, SetDefaultFilter and UpdateFilterConditions read it
        /// directly.
        /// </summary>
        public StatusesViewModel StatusesContext
        {
            get => GetValue<StatusesViewModel>();
            set => SetValue(value);
        }


        /// <summary>
        /// Each AddFilter inserts at its given index, so this order yields assignee at 0, sheet
        /// name at 1, description at 2 and General at 3. UpdateButtonTitle has no effect yet,
        /// because StatusesContext is still null.
        /// </summary>
        public FilterViewModel() : base()
        {
            AddAssigneeFilter(0);
            AddFilter(SHEETNAME, FilterItemModelView.FilterType.Text, null, 1);
            AddFilter(DESCRIPTION, FilterItemModelView.FilterType.Text, null, 2);

            AddGeneralFilter();

            UpdateButtonTitle();
        }


        public override Task Reload()
        {
            // Refills the assignee combo from the parent's current issues. It must run before
            // SetupConditions so the stored assignee can be found among the children.
            AddAssigneeFilter(0);
            // SetupConditions and SelectAll write FilterChecked onto the statuses of this clone.
            StatusesContext = StatusesViewModel.Instance.Clone(this);
            SetupConditions();
            return base.Reload();
        }


        /// <summary>
        /// Does nothing when FilterSettings.Load returns null. Otherwise it copies each stored
        /// value into the control whose Name matches, then merges the stored status checks into
        /// StatusesContext.
        /// </summary>
        private void SetupConditions()
        {
            SettingModel = FilterSettings.Load();
            if (SettingModel != null)
            {
                foreach (FilterItemModelView filter in Children)
                {
                    switch (filter.Name)
                    {
                        case MARKUPTYPE:
                            foreach (FilterItemModelView child in filter.Children.Cast<FilterItemModelView>())
                            {
                                switch (child.Name)
                                {
                                    case SHOWHIGHLIGHTS:
                                        child.BoolFilterValue = SettingModel.ShowHighLights;
                                        break;
                                    // OnlyProjectsheets is nullable, and a missing value leaves
                                    // the toggle unchecked.
                                    case SHEETProject:
                                        if (SettingModel.OnlyProjectsheets != null)
                                        {
                                            child.BoolFilterValue = SettingModel.OnlyProjectsheets.Value;
                                        }
                                        else
                                        {
                                            child.BoolFilterValue = false;
                                        }

                                        break;
                                    default:
                                        // Every other child is an issue-type entry whose
                                        // DataContext holds its IssueTypeEnum. The value is
                                        // round-tripped through its string form, and the entry is
                                        // checked only when the saved IssueTypes contains it. For
                                        // example, with IssueTypes = [PdfFamilyPlacement], only
                                        // that entry ends up checked.
                                        var type = child.DataContext.ToString().ToEnum<IssueTypeEnum>();
                                        child.BoolFilterValue = SettingModel.IssueTypes.Contains(type);
                                        break;
                                }


                            }

                            break;
                        case DESCRIPTION:
                            filter.StringFilterValue = SettingModel.Description;
                            break;
                        case ASSIGNEES:
                            // Looks for the child whose StringFilterValue equals the saved
                            // assignee. If that person no longer appears among the issues, index 0
                            // (Show All) is selected.
                            var selectedAssignee = filter.Children.FirstOrDefault(o => ((FilterItemModelView)o).StringFilterValue == SettingModel.Assignee) as FilterItemModelView;
                            var index = selectedAssignee == null ? 0 : filter.Children.IndexOf(selectedAssignee);
                            filter.SelectedIndex = index;
                            break;
                        case SHEETNAME:
                            filter.StringFilterValue = SettingModel.SheetName;
                            break; 
                    }
                }
                var statusModelView = StatusesContext.StatusesModels;
                // Check states are stored per PDF, keyed by the selected PDF's source path. When
                // none is stored for that path, a copy of the global SettingModel.StatusModels is
                // used instead. This requires an IssueSummaryViewModel ancestor with a
                // SelectedPdf.
                var storedCheckedStates = FilterSettings.LoadStoreSession(this.GetParentViewModel<IssueSummaryViewModel>().SelectedPdf.SourcePath);
                if (storedCheckedStates == null)
                {
                    storedCheckedStates = new List<StatusModel>(SettingModel.StatusModels);
                }

                // Stale entries are collected here and removed after the loop, because removing
                // from storedCheckedStates while iterating it with foreach would throw.
                List<StatusModel> removeStates = [];
                foreach (var storedState in storedCheckedStates)
                {
                    // Drops a stored state whose group no longer exists in the current status
                    // model.
                    if (!statusModelView.Any(o => o.Name == storedState.Group))
                    {
                        removeStates.Add(storedState);
                    }
                    else
                    {
                        foreach (StatusModelView view in statusModelView)
                        {
                            if (storedState.Group != view.Name)
                            {
                                continue;
                            }

                            // Drops a stored state whose level is not among the statuses of its
                            // group.
                            if (!view.Statuses.Any(o => o.Level == storedState.Level))
                            {
                                removeStates.Add(storedState);
                            }
                            else
                            {
                                foreach (StatusModel model in view.Statuses)
                                {
                                    // Copies the stored check onto the first status that Equals
                                    // the stored one, then stops searching.
                                    if (model.Equals(storedState))
                                    {
                                        model.FilterChecked = storedState.FilterChecked;
                                        break;
                                    }
                                }

                                // Marks the group as selected while at least one of its statuses
                                // is checked. It is re-evaluated for each stored state of the
                                // group, so the last pass reflects every copied check.
                                view.Selected = view.Statuses.Any(o => o.FilterChecked);
                            }
                        }
                    }
                }
                removeStates.ForEach(o =>
                {
                    storedCheckedStates.Remove(o);
                });
                // Only stored states that still match a current group and level remain.
                SettingModel.StatusModels = storedCheckedStates;
            }
        }


        /// <summary>
        /// Builds Show All and Show Unassigned, then adds the distinct non-empty assignees of the
        /// parent's issues, sorted with the default string comparer. For example, issues assigned
        /// "B", "A", "B" and "" give Show All, Show Unassigned, A, B. Without a parent only the
        /// first two are added. index is used only when the combo is first created. Every child of
        /// the parent must be an IssueModelView for the Cast to succeed.
        /// </summary>
        void AddAssigneeFilter(int index)
        {
            List<string> assignees = [];
            assignees.Add(SHOWALL);
            assignees.Add(SHOWUNASSIGNED);
            if (ParentViewModel != null)
            {
                assignees.AddRange(ParentViewModel.Children.Cast<IssueModelView>().Where(o => !string.IsNullOrEmpty(o.Assignee)).Select(o => o.Assignee).Distinct().OrderBy(o => o));
            }

            List<FilterItemModelView> models = [];
            foreach (var str in assignees)
            {
                FilterItemModelView filter = new FilterItemModelView();
                filter.ItemFilterType = FilterItemModelView.FilterType.List;
                filter.DataContext = str;
                // Title and StringFilterValue hold the same text. UpdateFilterConditions saves
                // Title, and SetupConditions searches by StringFilterValue.
                filter.StringFilterValue = str;
                filter.Title = filter.StringFilterValue;

                models.Add(filter);
            }

            if (_assigneeFilter == null)
            {
                _assigneeFilter = AddFilter(ASSIGNEES, FilterItemModelView.FilterType.ComboList, models, index);
            }
            else
            {
                // Refills the existing combo in place; its SelectedIndex is not changed here.
                _assigneeFilter.Children.ClearAllItems();
                foreach (var model in models)
                {
                    _assigneeFilter.Children.Add(model);
                }
            }
        }

        public string SelectAllButtonTitle
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public ICommand SelectAllCommand
        {
            // Each read creates a new command that can always execute.
            get => new DelegateCommand(SelectAll, () => true);
        }

        /// <summary>
        /// Toggles every group: if all are FilterChecked == true, all are unchecked, otherwise all
        /// are checked. A group whose value is null or false counts as unchecked, so one such group
        /// makes the press check everything. Errors are logged as critical and not rethrown.
        /// </summary>
        public void SelectAll()
        {
            try
            {
                ObservableRangeCollection<StatusModelView> statuses = StatusesContext.StatusesModels;
                bool allChecked = statuses.All(o => o.FilterChecked == true);


                foreach (StatusModelView status in statuses)
                {
                    status.FilterChecked = !allChecked;
                }

                UpdateButtonTitle();

            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Error SelectAll", DebugLog.Release);
            }
        }

        public void UpdateButtonTitle()
        {
            if (StatusesContext == null)
            {
                return;
            }
            bool allChecked = StatusesContext.StatusesModels.All(o => o.FilterChecked == true);

            // The caption names what the next press will do.
            SelectAllButtonTitle = allChecked ? "Uncheck All" : "Check All";
        }




        private void AdditionalStatusFilters(List<FilterItemModelView> filtersModels)
        {
        }


        /// <summary>
        /// Adds one List entry per IssueTypeEnum value except Draw and None, captioned by its
        /// description. The highlight toggle and the layout-name toggle follow, and the whole list
        /// is inserted as General at index 3. Draw has no entry of its own; UpdateFilterConditions
        /// adds it whenever PdfFamilyPlacement is checked.
        /// </summary>
        private void AddGeneralFilter()
        {
            List<IssueTypeEnum> types = Enum.GetValues(typeof(IssueTypeEnum)).Cast<IssueTypeEnum>().ToList();
            List<IssueTypeEnum> filteredList = [];
            foreach (IssueTypeEnum issueTypeEnum in types)
            {
                if (issueTypeEnum is not (IssueTypeEnum.Draw or IssueTypeEnum.None))
                {
                    filteredList.Add(issueTypeEnum);
                }
            }
            
            List<FilterItemModelView> filters = [];
            foreach (var type in filteredList)
            {
                FilterItemModelView filter = new FilterItemModelView();
                filter.ItemFilterType = FilterItemModelView.FilterType.List;
                filter.DataContext = type;
                // The enum value is read back from DataContext, not from this Name.
                filter.Name = type.GetDescription();
                filter.Title = filter.Name;
              
                filters.Add(filter);
            }

            FilterItemModelView highlightFilter = GetHighlightFilter();
            var relatedSheetFilter = GetRelatedSheetFilter();
            filters.Add(highlightFilter);
            if (relatedSheetFilter != null)
            {
                filters.Add(relatedSheetFilter);
            }
            
            AddFilter(MARKUPTYPE, FilterItemModelView.FilterType.List, filters, 3);
            
        }

        /// <summary>
        /// Unlike the type entries, this toggle has no DataContext. It must therefore be matched by
        /// Name before any default branch that calls DataContext.ToString().
        /// </summary>
        private FilterItemModelView GetRelatedSheetFilter()
        {
           

            return new FilterItemModelView()
            {
                BoolFilterValue = false,
                ItemFilterType = FilterItemModelView.FilterType.List,
                Title = SHEETProject,
                Name = SHEETProject
            };
        }

        /// <summary>
        /// Also has no DataContext and starts with the default BoolFilterValue; it is matched by
        /// Name in the same way as the layout-name toggle.
        /// </summary>
        private static FilterItemModelView GetHighlightFilter()
        {
            return new FilterItemModelView()
            {
                ItemFilterType = FilterItemModelView.FilterType.List,
                Title = SHOWHIGHLIGHTS,
                Name = SHOWHIGHLIGHTS
            };
        }

        /// <summary>
        /// Creates one top-level filter and inserts it at index, which must not exceed the current
        /// Children count. For List and ComboList, defaultValue must be a sequence of ModelView,
        /// and the first child is selected. For Checkable, a value that cannot be unboxed to bool
        /// is logged and replaced by false. For Text, the value's string or an empty string is
        /// used, with a placeholder such as "Filter by sheet name".
        /// </summary>
        FilterItemModelView AddFilter(string name, FilterItemModelView.FilterType filterType, object defaultValue = null, int index = 0)
        {
            FilterItemModelView vm = new FilterItemModelView();
            vm.ItemFilterType = filterType;
            vm.Title = name;
            vm.Name = name;

            switch (filterType)
            {
                case FilterItemModelView.FilterType.List:
                case FilterItemModelView.FilterType.ComboList:

                    vm.Children.AddRange((IEnumerable<ModelView>)defaultValue);
                    vm.SelectedIndex = 0;
                    break;
                case FilterItemModelView.FilterType.Checkable:
                    try
                    {
                        vm.BoolFilterValue = (bool)defaultValue;
                    }
                    catch (Exception ex)
                    {
                        vm.BoolFilterValue = false;
                        Log.LogException(ex);
                    }

                    break;
                case FilterItemModelView.FilterType.Text:
                    vm.StringFilterValue = defaultValue?.ToString() ?? string.Empty;
                    vm.NullText = "Filter by " + name.ToLower();
                    break;
            }

            Children.Insert(index, vm);

            return vm;
        }


        /// <summary>
        /// Resets the panel: every General child is checked, both text boxes are cleared and the
        /// assignee goes back to Show All. For statuses, only the group named StandardTypeId stays
        /// selected, with all its statuses checked except Completed. Every other group is cleared.
        /// </summary>
        public void SetDefaultFilter()
        {
            foreach (FilterItemModelView filter in Children)
            {
                if (filter.Name == MARKUPTYPE)
                {
                    filter.Children.Cast<FilterItemModelView>().ForEach(o => o.BoolFilterValue = true);
                    continue;
                }
                if (filter.Name == SHEETProject || filter.Name == SHOWHIGHLIGHTS)
                {
                    filter.BoolFilterValue = true;
                }


                if (filter.Name == SHEETNAME)
                {
                    filter.StringFilterValue = "";
                }

                if (filter.Name == DESCRIPTION)
                {
                    filter.StringFilterValue = "";
                }

                if (filter.Name == ASSIGNEES)
                {
                    filter.SelectedIndex = 0;
                }
            }

            foreach (StatusModelView individualStatus in StatusesContext.StatusesModels)
            {
                if (individualStatus.Name == StatusModel.StandardTypeId)
                {
                    foreach (StatusModel status in individualStatus.Statuses)
                    {
                        individualStatus.Selected = true;
                        status.FilterChecked = true;
                        if (status.Name == StatusEnum.Completed.ToString())
                        {
                            status.FilterChecked = false;
                            // The group's FilterChecked becomes null rather than true, because not
                            // all of its statuses are now checked.
                            status.ParentGroup.FilterChecked = null;
                        }
                    }
                }
                else
                {
                    individualStatus.Statuses.ForEach(o => o.FilterChecked = false);
                    individualStatus.Selected = false;
                }
            }
        }

        /// <summary>
        /// Rebuilds SettingModel from the current controls, then stores the checked statuses for
        /// the selected PDF so the next SetupConditions restores them.
        /// </summary>
        public void UpdateFilterConditions()
        {
            // With nothing stored, Load gave no settings, so they are built here from the UI.
            SettingModel ??= new FilterSettings();
            // Both lists are cleared so they hold only what the controls show now.
            SettingModel.StatusModels.Clear();
            SettingModel.IssueTypes.Clear();

            foreach (FilterItemModelView filter in Children)
            {
                if (filter.Name.Equals(MARKUPTYPE))
                {
                    var childres = filter.Children.Cast<FilterItemModelView>();
                    if (childres.Any())
                    {
                        foreach (FilterItemModelView child in childres)
                        {
                            switch (child.Name)
                            {
                                case SHOWHIGHLIGHTS:
                                    SettingModel.ShowHighLights = child.BoolFilterValue;
                                    break;
                                case SHEETProject:
                                    SettingModel.OnlyProjectsheets = child.BoolFilterValue;
                                    break;
                                default:
                                    var type = child.DataContext.ToString().ToEnum<IssueTypeEnum>();
                                    if (child.BoolFilterValue)
                                    {
                                        SettingModel.IssueTypes.Add(type);
                                        // Checking PdfFamilyPlacement also admits Draw, which has
                                        // no checkbox of its own. For example, checking only that
                                        // entry gives IssueTypes = [PdfFamilyPlacement, Draw].
                                        if (type == IssueTypeEnum.PdfFamilyPlacement)
                                        {
                                            SettingModel.IssueTypes.Add(IssueTypeEnum.Draw);
                                        }
                                    }
                                    break;
                            }
                        }

                    }


                }

                if (filter.Name.Equals(DESCRIPTION))
                {
                    SettingModel.Description = filter.StringFilterValue;
                }

                if (filter.Name.Equals(SHEETNAME))
                {
                    var value = filter.StringFilterValue;
                    SettingModel.SheetName = value;
                }

                if (filter.Name.Equals(ASSIGNEES))
                {
                    // Saves the selected item's Title, which equals its StringFilterValue, so the
                    // lookup in SetupConditions finds it again. SelectedIndex must point inside
                    // Children.
                    var value = filter.Children[filter.SelectedIndex].Title;
                    SettingModel.Assignee = value;
                }
            }

            // Collects the checked statuses across all groups. If none are checked, StatusModels
            // stays empty from the Clear above.
            var statuses = StatusesContext.StatusesModels.SelectMany(o => o.Statuses).Where(o => o.FilterChecked);
            if (statuses.Any())
            {
                SettingModel.StatusModels = statuses.ToList();

            }

            // Saved under the PDF's source path; LoadStoreSession reads this before falling back
            // to the global settings.
            FilterSettings.StoreSession(this.GetParentViewModel<IssueSummaryViewModel>().SelectedPdf.SourcePath, SettingModel.StatusModels);
        }


        public void SetState(StatusModel selectedStatus)
        {
        }
    }
}
