/*
 * Keeps a list of issue entries in Children and shows it through a shared collection view
 * (ColView), which filters using the saved FilterViewModel settings and sorts using the saved
 * SortViewModel settings. Changing SelectedModel drives the rest: the outgoing issue's image and
 * markup state is reset, and the new one's page is rendered, its markup shown and the zoomer moved
 * to it. RenderAllMarkups gathers the visible issues on the selected page into one synthetic
 * GroupIssue, and calling it again tears the group down. The IsShowAll flag suppresses the
 * selection side effects while these bulk changes run. Work that touches the host goes through
 * Globals.PlatformType, and a detail panel is built on demand and reuses this object's Children
 * and ColView.
 */
using Daldevik.Core.Mvvm.ModelViews;
using Daldevik.Core.Mvvm.Models;
using Daldevik.Core.Mvvm.Views;
using Daldevik.Core.Mvvm.Views.Component;
using Daldevik.Mvvm.Views;
using Daldevik.Utility;
using Daldevik.Utility.Extensions;
using Daldevik.Utility.Mvvm.ModelViews;
using Daldevik.Utility.Mvvm.ViewModels;
using Daldevik.Utility.Mvvm.Views;
using Microsoft.VisualStudio.PlatformUI;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using CollectionViewSource = System.Windows.Data.CollectionViewSource;

namespace Daldevik.Core.Mvvm.ViewModels
{
    /// <summary>
    /// Most properties are kept in the base class store through GetValue and SetValue. The command
    /// properties pass an explicit key instead of relying on their own member name.
    /// </summary>
    public class IssueControlViewModel : ViewModel
    {
        #region Fields              

        /// <summary>
        /// Mirrors the last value written through IsSheetFiltered. FilterModels compares the two,
        /// and when they differ it restores the property and reruns AddCurrentViewToFilter instead
        /// of filtering.
        /// </summary>
        private bool _isSheetFiltered;
        /// <summary>
        /// Holds the sort settings last loaded by SortModels.
        /// </summary>
        private SortViewModel.SortSettings _sortSet;
        #endregion Fields


        /// <summary>
        /// The standalone app has no host view, so no sheet name is current.
        /// </summary>
        public string Platform_GetCurrentViewName()
        {
            // AutoCAD and Revit each ask their own manager for the active view's name. Every other
            // platform falls through to the default.
            switch (Globals.PlatformType)
            {
                case Platform.ACAD: return Platform_GetCurrentViewName_Acad();
                case Platform.REVIT: return Platform_GetCurrentViewName_Revit();
                default: return string.Empty;
            }
        }

        private string Platform_GetCurrentViewName_Acad()
        {
            // The manager is created only to query the active view name and is not kept
            // afterwards.
            Daldevik.Acad.Core.ACAD.ACADManager manager= new Daldevik.Acad.Core.ACAD.ACADManager(null);          
            
            return manager.GetCurrentViewName();
        }

        private string Platform_GetCurrentViewName_Revit()
        {
            return new Daldevik.Rvt.Core.Revit.RevitManager(null).GetCurrentViewName();
        }
        #region Properties
        public IssueTypeEnum IssueType { get; private set; }
        public string GridFilterString
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public bool OnlyCurrentView
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// The setter writes both the base store and _isSheetFiltered, so FilterModels can detect
        /// when the two disagree.
        /// </summary>
        public bool IsSheetFiltered
        {
            get { return GetValue<bool>(); }
            set
            {
                SetValue(value);
                _isSheetFiltered = value;
            }
        }
        public ICommand AddCurrentViewToFilterCommand
        {
            get { return GetValue<ICommand>("AddCurrentViewToFilter"); }
            set { SetValue(value, "AddCurrentViewToFilter"); }
        }

        /// <summary>
        /// Toggles the host's current view name in the saved sheet filter. For example, with
        /// SheetName "A101;A102" and view "A102", switching the flag off leaves "A101;". Switching
        /// it on replaces the whole filter with "A102".
        /// </summary>
        public void AddCurrentViewToFilter()
        {
            try
            {
                // Nothing can be edited until SetupFilterView has created the filter panel model.
                if (LastFilterViewModel == null) return;

                FilterSettings filterSet = LastFilterViewModel.SettingModel;
                string ViewName = Platform_GetCurrentViewName();
                if (!IsSheetFiltered)
                    filterSet.SheetName = filterSet.SheetName.Replace(ViewName, "");
                else
                {
                    // A selection whose sheet name is not part of the view name would be hidden by
                    // the new filter, so it is dropped first. For example, view "A101 - Plan"
                    // keeps an issue on sheet "A101".
                    if (SelectedModel != null)
                    {
                        if (!ViewName.Contains(SelectedModel.IssueData.PageModel.SheetName))
                            SelectedModel = null;
                    }
                    filterSet.SheetName = ViewName;
                }

                // The settings are persisted before FilterModels rebuilds the predicate from them.
                filterSet.Save();
                FilterModels();
            }
            catch (Exception ex)
            {
                ex.LogException(Severity.Critical, "Error AddCurrentViewToFilter");
            }
        }
        public bool IsFilterButtonOpened
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool IsSortButtonOpened
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool HasModels
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool ShowFilterPanel
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public int Maximum
        {
            get { return GetValue<int>(); }
            set { SetValue(value); }
        }
        #endregion Properties

        /// <summary>
        /// Builds the view model without a view.
        /// </summary>
        public IssueControlViewModel() : this(null)
        {
        }

        /// <summary>
        /// Clean empties this list and then sets it to null.
        /// </summary>
        public List<IssueModelView> FilteredIssues { get; set; } = new List<IssueModelView>();
        /// <summary>
        /// The number of the page last rendered. Starting at -1 means the first selection always
        /// counts as a page change in UpdateSelection.
        /// </summary>
        private int currentPage { get; set; } = -1;

        /// <summary>
        /// The collection handler is attached before any item arrives, so counts and clean handlers
        /// cover every addition. GetDefaultView returns the same view object for the same
        /// collection, so the filter and sort set here also apply to the detail panel, which asks
        /// for that default view in IssueDetailView_Loaded.
        /// </summary>
        public IssueControlViewModel(IssueControlView issueControlView) : base(issueControlView)
        {
            Children.CollectionChanged += Children_CollectionChanged;
            ColView = ColView ?? CollectionViewSource.GetDefaultView(Children);
            OpenIssueDetailCommand = new DelegateCommand(OpenIssueDetail);
            AddCurrentViewToFilterCommand = new DelegateCommand(AddCurrentViewToFilter);
            RenderAllMarkupsCommand = new DelegateCommand(RenderAllMarkups);
           
        }

        /// <summary>
        /// When the selection is about to change, the outgoing issue drops its cached image, markup
        /// display and selected flag. This is skipped while IsShowAll is set, so group render and
        /// its teardown do not reset issues they are managing.
        /// </summary>
        protected override void OnPropertyChanging(string propertyName, object oldValue, object newValue)
        {
            if (propertyName == nameof(SelectedModel))
            {
                if (IsShowAll) return;
                if (oldValue != null)
                {
                    var oldIssue = oldValue as IssueModelView;
                    if (oldIssue!=null)
                    {
                        oldIssue.ImgBin = null;
                        oldIssue.DisplayMarkup = false;
                        oldIssue.Selected = false;
                    }
                  
                }

                // Clearing the selection also asks the issue that SelectedModel currently returns
                // to clean its platform render.
                if (newValue == null) SelectedModel?.Platform_RenderClean();
            }
            base.OnPropertyChanging(propertyName, oldValue, newValue);
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Only a non-null selection starts rendering. UpdateSelection is async void, so the
            // setter returns before the render finishes.
            if (propertyName == nameof(SelectedModel) && SelectedModel != null)
            {
                UpdateSelection(SelectedModel);
            }
            base.OnPropertyChanged(propertyName);
        }

        public bool LoadingIssue
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Without a group render, this shows the loading flag when the page changes, renders the
        /// page, sets the markup display from the switches, updates any open detail panel, shows
        /// the markup, zooms and clears the flag. With a group active and IsShowAll off, it tears
        /// the group down, waits, and calls itself again.
        /// </summary>
        private async void UpdateSelection(IssueModelView selectedModel)
        {
            try
            {
                // Issues marked busy are skipped, because Reload and RenderAllMarkups mark issues
                // busy while changing them.
                if (selectedModel.IsBusy) return;
                if (GroupIssue == null)
                {
                    var issm = GetParentViewModel<IssueSummaryViewModel>();

                    // For example, with currentPage -1 and the issue on page 3, the loading flag
                    // shows and the 400 ms wait runs. The next selection on page 3 skips both.
                    if (currentPage != selectedModel.IssueData.PageModel.Number)
                    {
                        issm.LoadingPDF = true;
                        await Task.Delay(400);
                    }
                    RenderPage(selectedModel);

                    selectedModel.DisplayMarkup = SwitchesViewModel.GetDisplayState();
                    issueDetailViewModel?.UpdateSelection(selectedModel);

                    await selectedModel.ShowMarkup();
                    ZoomToMarkup(selectedModel);
                    issm.LoadingPDF = false;
                    return;
                }

                // While IsShowAll is set, the group stays as it is and nothing is rendered.
                if (!IsShowAll)
                {
                    GroupIssue.IsGroupRender = false;
                    ClearGroupRender();
                    await Task.Delay(100);
                    // The repeat call is not awaited. Because GroupIssue is now null, it takes the
                    // first branch.
                    UpdateSelection(selectedModel);
                }
            }
            catch (Exception ex)
            {
                // The loading flag is cleared on failure so the summary does not stay in its
                // loading state.
                if (GetParentViewModel<IssueSummaryViewModel>() is IssueSummaryViewModel issm) issm.LoadingPDF = false;
                ex.LogException(Severity.Critical, "Error {UpdateSelection}");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The standalone app zooms in the summary's own zoomer. Other platforms zoom only when a
        /// detail panel exists, and the null-conditional chain passes null if its zoomer is
        /// missing.
        /// </summary>
        private void ZoomToMarkup(IssueModelView selectedModel)
        {
            if (Globals.PlatformType == Platform.SA)
                selectedModel.ZoomToIssue(GetParentViewModel<IssueSummaryViewModel>().ImgZoomerControl.ImgZoomer);
            else if (issueDetailView != null)
                selectedModel.ZoomToIssue(issueDetailView?.ImgZoomer?.ImgZoomer);
        }

        private void RenderPage(IssueModelView selectedModel)
        {
            // The page image is only needed by the standalone zoomer or by an open detail view.
            if (Globals.PlatformType == Platform.SA || issueDetailViewModel != null)
            {
                // The page number is recorded before rendering, so the next selection on the same
                // page skips the loading wait.
                currentPage = selectedModel.IssueData.PageModel.Number;
                selectedModel.IssueData.PageModel.Render(true);
                SetCurrentPdfPage(selectedModel.IssueData.PageModel);
            }
        }

        /// <summary>
        /// Every change refreshes the counts. Each added item is cast to IssueModelView, so any
        /// other item type throws and is logged.
        /// </summary>
        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                UpdateCount();

                if (e.NewItems == null) return;
                foreach (IssueModelView newIssueModelView in e.NewItems)
                {
                    // WeakEventManager holds the handler weakly, so this subscription does not
                    // keep added issues alive.
                    WeakEventManager<IssueControlViewModel, EventArgs>.AddHandler(this, "CleanEvent", newIssueModelView.Clean);
                }
            }
            catch (Exception ex)
            {
                ex.LogException(Severity.Critical, "Undefined Exception");
            }
        }

        /// <summary>
        /// Snapshots from an open detail panel are updated first. Then each child's save messages,
        /// a group issue included if present, are gathered into one result. An empty list yields an
        /// empty result.
        /// </summary>
        public override ValidationResult Save()
        {
            issueDetailViewModel?.UpdateSnapShots();
            var result = new ValidationResult();
            foreach (var modelView in Children)
            {
                result.AddMessage(((IssueModelView)modelView).IssueData.Save());
            }
            return result;
        }

        /// <summary>
        /// A guard that is set while group render is built or cleared. While it is true,
        /// OnPropertyChanging skips resetting issues and UpdateSelection leaves the group alone.
        /// </summary>
        public bool IsShowAll
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// The setter forwards the text to the summary's FootNote on the UI thread, except while
        /// the settings view is current. It assumes the current view's DataContext is an
        /// IssueSummaryViewModel.
        /// </summary>
        public string DisplayCount
        {
            get { return GetValue<string>(); }
            set
            {
                SetValue(value);
                if (MainPage.Instance.ViewModel.CurrentView is SettingsView) return;
                MainPage.Instance.Dispatcher.Invoke(() =>
                {
                    (MainPage.Instance.ViewModel.CurrentView.DataContext as IssueSummaryViewModel).FootNote = value;
                });
            }
        }

        #region Filter Panel Methods

        /// <summary>
        /// Creates a fresh filter model each call, titled with the selected PDF's path. It must run
        /// before FilterModels, because CreateFilterPredicate reads
        /// LastFilterViewModel.SettingModel.
        /// </summary>
        public void SetupFilterView()
        {
            LastFilterViewModel = new FilterViewModel();
            LastFilterViewModel.SetParentViewModel(this);
            LastFilterViewModel.Title = GetParentViewModel<IssueSummaryViewModel>().SelectedPdf.PDFDocumentPath;
            LastFilterViewModel.Reload();
            // The sort model is static, so it is created once and shared by every instance. Only
            // its parent is repointed to the latest one.
            if (LastSortViewModel == null)
            {
                LastSortViewModel = new SortViewModel();
                LastSortViewModel.Init(null);
            }
            LastSortViewModel.SetParentViewModel(this);
        }

        #endregion Filter Panel Methods

        #region IssueDetail Methods

        public IssueDetailView issueDetailView { get; set; }
        public IssueDetailViewModel issueDetailViewModel { get; set; }

        /// <summary>
        /// An existing detail view is reused. The zoomer is linked back to this controller, the
        /// cancellation Token is shared, and IssueDetailView_Unloaded releases the references
        /// later.
        /// </summary>
        public void SetupIssueDetailView()
        {

            if (issueDetailView == null) issueDetailView = new IssueDetailView();
            issueDetailViewModel = issueDetailView.ViewModel;
            issueDetailView.ImgZoomer.IssueController = this;
            issueDetailViewModel.SetParentViewModel(this);
            issueDetailViewModel.Token = Token;
            issueDetailView.Unloaded += IssueDetailView_Unloaded;
        }



        public ICommand RenderAllMarkupsCommand
        {
            get { return GetValue<ICommand>("RenderAllMarkups"); }
            set { SetValue(value, "RenderAllMarkups"); }
        }


        /// <summary>
        /// The synthetic issue that holds the group's members. A non-null value means group render
        /// is active.
        /// </summary>
        public IssueModelView GroupIssue
        {
            get { return GetValue<IssueModelView>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Works as a toggle: if a group exists, ClearGroupRender removes it and the method stops.
        /// Otherwise it needs a selection whose page is in the host's current view.
        /// </summary>
        public async void RenderAllMarkups()
        {
            var summary = GetParentViewModel<IssueSummaryViewModel>();
            if (summary.IsImporting)
            {
                AlertUser("Importing", "Importing is in progress Please wait...");
                return;
            }

            if (ClearGroupRender()) return;
            if (SelectedModel == null)
            {
                summary.SetStatusNote("Select an issue first");
                return;
            }
            if (!SelectedModel.IssueData.PageModel.Platform_IsCurrentView()) return;

            GroupIssue = new IssueModelView();
            GroupIssue.OriginalModel = new Issue();
            GroupIssue.IssueData.IssueType = IssueTypeEnum.UnKnow;
            GroupIssue.IsGroupRender = true;
            GroupIssue.ParentViewModel = GetParentViewModel<IssueSummaryViewModel>();
            // Only issues passing the current filter are read from ColView. For example, if page 2
            // shows five issues and three pass ValidateMarkupForRender, the group has three
            // members.
            var issues = ColView.Cast<IssueModelView>().Where(o => o.IssueData.PageModel.Number == SelectedModel.IssueData.PageModel.Number)
                .ToList();
            for (var index = 0; index < issues.Count; index++)
            {
                var model = issues.ElementAt(index);
                if (model.ValidateMarkupForRender())
                    GroupIssue.Issues.Add(model);
            }

            // When no member qualifies, the group is abandoned and the selection's group flag is
            // cleared.
            if (!GroupIssue.Issues.Any())
            {
                if (SelectedModel != null)
                    SelectedModel.IsGroupRender = false;
                GroupIssue = null;
                return;
            }

            // The group borrows the selected issue's page and annotation, so GroupIssue has a
            // parsed issue to initialise from.
            var dummyIssue = new Issue();
            dummyIssue.PageModel = SelectedModel.IssueData.PageModel;
            dummyIssue.AnnotID = SelectedModel.IssueData.AnnotID;
            dummyIssue.AnnotationNET = SelectedModel.IssueData.PageModel.GetAnnotation(dummyIssue.AnnotID);
            dummyIssue.AnnotDic = dummyIssue.AnnotationNET.getAnnotDictionary();
            dummyIssue.ParseIssue();
            // The selection is cleared while IsShowAll is still false, so OnPropertyChanging
            // resets the outgoing issue.
            SelectedModel = null;
            await Task.Delay(100);
            IsShowAll = true;
            GroupIssue.Init(dummyIssue);
            GroupIssue.DisplayMarkup = true;
            // Each member's rectangle is merged in turn into the group's rectangle, giving one
            // area that covers all members.
            GroupIssue.Issues.ForEach(o => { GroupIssue.IssueData.Rectangle = MathEx.MergRectangle(GroupIssue.Bound, o.IssueData.Rectangle); });
            Children.Add(GroupIssue);
            GroupIssue.Selected = true;
            await GroupIssue.ShowMarkup();
            foreach (var IM in GroupIssue.Issues)
            {
                // Each member is marked busy while its Selected flag is set, matching the IsBusy
                // check that makes UpdateSelection skip busy issues.
                IM.IsBusy = true;
                IM.Selected = true;
                IM.IsBusy = false;
            }

            IsShowAll = false;
        }

        /// <summary>
        /// Returns true only when a group existed and was removed. IsShowAll brackets the work so
        /// the reset of every child's selection and images does not trigger selection handling.
        /// </summary>
        private bool ClearGroupRender()
        {
            if (GroupIssue != null)
            {
                IsShowAll = true;
                Children.Remove(GroupIssue);
                GroupIssue.Platform_RenderClean();
                GroupIssue.IsGroupRender = false;
                GroupIssue.ImgPath = null;
                GroupIssue.ImgBin = null;
                GroupIssue.IssueData.Rectangle = Rect.Empty;
                foreach (var model in Children)
                {
                    ((IssueModelView)model).Selected = false;
                    ((IssueModelView)model).ImgBin = null;
                    ((IssueModelView)model).ImgPath = null;
                }
                GroupIssue = null;
                IsShowAll = false;
                return true;
            }
            return false;
        }

        public ICommand OpenIssueDetailCommand
        {
            get { return GetValue<ICommand>("OpenIssueDetail"); }
            set { SetValue(value, "OpenIssueDetail"); }
        }

        /// <summary>
        /// Needs a selection. The rest of the setup waits for IssueDetailView_Loaded, once the
        /// summary has added the view.
        /// </summary>
        public void OpenIssueDetail()
        {
            try
            {
                if (SelectedModel == null) return;
                var currentView = MainPage.Instance.ViewModel.CurrentView.DataContext;
                SetupIssueDetailView();
                SelectedModel.DisplayMarkup = true;
                issueDetailView.Loaded += IssueDetailView_Loaded;
                GetParentViewModel<IssueSummaryViewModel>().AddView(issueDetailView);
            }
            catch (Exception ex)
            {
                ex.LogException(Severity.Critical, "Error {OpenIssueDetail}");
            }
        }

        /// <summary>
        /// References are kept while the settings view is current, so returning from settings finds
        /// the panel intact. Otherwise they are dropped, and the finally block runs a full
        /// collection, waits for finalizers, then collects again.
        /// </summary>
        private void IssueDetailView_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (issueDetailView != null)
                {
                    if (MainPage.Instance.ViewModel.CurrentView is SettingsView) return;
                    issueDetailView.Unloaded -= IssueDetailView_Unloaded;

                    issueDetailViewModel = null;
                    issueDetailView = null;
                }
            }
            catch (Exception ex)
            {
                ex.LogException(Severity.Critical, "Undefined Exception");
            }
            finally
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
        }

        /// <summary>
        /// Hands the detail model this object's Children and default view. On platforms other than
        /// standalone it also loads the page image into the panel's zoomer, then prepares the
        /// neighbours.
        /// </summary>
        private void IssueDetailView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                issueDetailView.ViewModel.Busy = false;
                issueDetailView.Loaded -= IssueDetailView_Loaded;
                if (SelectedModel == null) return;
                issueDetailView.Loaded -= IssueDetailView_Loaded;
                issueDetailView.ViewModel.SetParentViewModel(this);
                issueDetailView.ViewModel.Children = Children;
                issueDetailView.ViewModel.ColView = CollectionViewSource.GetDefaultView(Children);
                // The index is taken in the view's filtered and sorted order, so it is -1 if the
                // selection is hidden.
                issueDetailView.ViewModel.PreviousIndex = CollectionViewSource.GetDefaultView(Children).Cast<IssueModelView>().ToList().IndexOf(SelectedModel);
                issueDetailView.ViewModel.PreviousCount = issueDetailView.ViewModel.ColView.Cast<IssueModelView>().Count();
                // In the standalone app, the panel's own zoomer shows the page, so only other platforms load
                // the image here.
                if (Globals.PlatformType != Platform.SA)
                {
                    var pageModel = SelectedModel.IssueData.PageModel;
                    pageModel.Render(true);
                    issueDetailView.ImgZoomer.ImgSource = pageModel.ImgPath.ToImageSource();
                }
                issueDetailViewModel.UpdateSelection(SelectedModel);

                // The issues just before and after the current position are prepared. For example,
                // at position 4 these are 3 and 5.
                issueDetailView.ViewModel.PrepareNextModel(issueDetailView.ViewModel.ColView.CurrentPosition - 1);
                issueDetailView.ViewModel.PrepareNextModel(issueDetailView.ViewModel.ColView.CurrentPosition + 1); // PREPARING NEXT MODEL
                issueDetailView.ViewModel.CheckNavigationStatus();
                issueDetailView.ViewModel.Busy = false;
            }
            catch (Exception ex)
            {
                ex.LogException(Severity.Critical, "Undefined Exception");
            }
        }

        #endregion IssueDetail Methods

        /// <summary>
        /// The page and issue reload runs on the thread pool and is not awaited. The detail panel
        /// reload and the base reload therefore start at once. Filtering and sorting come last and
        /// marshal back to the UI through the dispatcher.
        /// </summary>
        public override Task Reload()
        {
            Task.Run(delegate
            {
                ReloadPages();
                foreach (IssueModelView m in Children)
                {
                    m.IsBusy = true;
                    // Resetting IsParsed makes each issue parse its data again during Reload.
                    m.IssueData.IsParsed = false;
                    m.Reload();
                    m.IsBusy = false;
                }
                FilterModels();
                SortModels();
            });
            issueDetailViewModel?.Reload();
            return base.Reload();
        }

        public void ReloadPages()
        {
            // Distinct collapses pages shared by several issues, so each distinct entry is
            // reloaded once.
            var pageModels = Children.Cast<IssueModelView>().Select(o => o.IssueData.PageModel).Distinct();
            foreach (var pageModel in pageModels)
            {
                pageModel.Reload();
            }
        }

        public void CheckViewPages()
        {
            // ToList takes a snapshot of the children before the page check runs.
            var pageModels = Children.Cast<IssueModelView>().ToList().Select(o => o.IssueData.PageModel).Distinct();
            foreach (var pageModel in pageModels)
            {
                pageModel.Platform_CheckSheetAvailability();
            }
        }

        public IssueModelView SelectedModel
        {
            get { return GetValue<IssueModelView>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Does nothing when the path is null. An empty path still records the page number but
        /// shows no image. The standalone summary zoomer and any open detail panel both receive the
        /// image on the UI thread.
        /// </summary>
        internal void SetCurrentPdfPage(PdfPage pageModel)
        {
            if (pageModel.ImgPath != null)
            {
                currentPage = pageModel.Number;
                UiView.Dispatcher.Invoke(async () =>
                {
                    if (string.IsNullOrEmpty(pageModel.ImgPath)) return;
                    var imageSource = pageModel.ImgPath.ToImageSource();
                    if (Globals.PlatformType == Platform.SA)
                    {
                        (ParentViewModel as IssueSummaryViewModel).ImgZoomerControl.ImgSource = imageSource;
                    }
                    if (issueDetailViewModel != null)
                    {
                        issueDetailView.ImgZoomer.ImgSource = imageSource;
                        await Task.Delay(100);
                    }
                });
            }
        }

        public Visibility SAVisibility
        {
            get { return GetValue<Visibility>(); }
            set { SetValue(value); }
        }

        #region Filtering And Sorting
        /// <summary>
        /// Runs on the UI dispatcher. A fresh predicate is built each call, because the predicate
        /// captures the settings object at creation. A selection no longer in the filtered view is
        /// cleared before the counts are refreshed.
        /// </summary>
        public async void FilterModels()
        {
            await Children.Dispatcher.Invoke(async () =>
              {
                  if (_isSheetFiltered != IsSheetFiltered)
                  {
                      IsSheetFiltered = _isSheetFiltered;
                      AddCurrentViewToFilter();
                      return;
                  }

                  ColView.Filter = CreateFilterPredicate();
                  await Task.Delay(20);
                  if (DisplayCount == "0 /" || !ColView.Cast<object>().Any(o => o == SelectedModel))
                  {
                      SelectedModel = null;
                  }
                  UpdateCount();
              });
        }

        /// <summary>
        /// Counts only visible items against the base Count. For example, 7 of 20 gives "7 / 20".
        /// </summary>
        private void UpdateCount()
        {
            Children.Dispatcher.Invoke(() =>
            {
                if (ColView != null)
                {
                    VisibleCount = ColView.Cast<object>().Count();
                    DisplayCount = $"{VisibleCount} / {Count}";
                }
            });
        }

        /// <summary>
        /// The checks are combined with AND, and each one runs only while the result is still true.
        /// An issue whose status is not checked is always hidden, so with no status checked nothing
        /// shows. Description and SheetName hold semicolon lists matched case-insensitively, and
        /// any one term is enough.
        /// </summary>
        private Predicate<object> CreateFilterPredicate()
        {
            FilterSettings filterSet = LastFilterViewModel.SettingModel;
            return x =>
            {
                bool result = true;
                IssueModelView model = x as IssueModelView;
                if (filterSet == null) return true;
                if (result)
                    result =
                        filterSet.StatusModels.Any(
                            o => o.FilterChecked && o.Equals(model.IssueData.CustomStatus));
                if (result && filterSet.OnlyProjectsheets == true)
                    result = model.IssueData.PageModel.IsMissingSheet ==
                             !filterSet.OnlyProjectsheets;
                if (result && !filterSet.ShowHighLights)
                    result = !model.IsHighlightMarkup;
                if (result && filterSet.IssueTypes.Any())
                    result = filterSet.IssueTypes.Contains(model.IssueType);
                if (result && !string.IsNullOrEmpty(filterSet.Description))
                    result = filterSet.Description.Split(';').Any(
                                   o => model.DisplaySubject.Contains(o.Trim(), System.StringComparison.OrdinalIgnoreCase));
                if (result && !string.IsNullOrEmpty(filterSet.SheetName))
                {
                    // The sheet terms are matched against the page name followed by the sheet
                    // number. For example, "Plan" and "A101" give "PlanA101", so a term "a101"
                    // matches.
                    string sheetNameNumber = model.IssueData.PageModel.Name + model.IssueData.PageModel.SheetNumber;
                    result = filterSet.SheetName.Split(';').Any(
                                   o => sheetNameNumber.Contains(o.Trim(), System.StringComparison.OrdinalIgnoreCase));
                }

                if (result && filterSet.Assignee != null && filterSet.Assignee != FilterViewModel.SHOWALL)
                {
                    var ass = filterSet.Assignee;
                    // SHOWALL skips this check. SHOWUNASSIGNED matches issues whose assignee is
                    // the empty string.
                    if (ass == FilterViewModel.SHOWUNASSIGNED)
                        ass = "";
                    result = model.Assignee.Equals(ass);
                }

                return result;
            };
        }

        internal void SortModels()
        {
            // Saved sort settings are reloaded on each call and then applied on the UI thread.
            _sortSet = SortViewModel.SortSettings.Load();
            Children.Dispatcher.Invoke(() =>
            {
                Sort(_sortSet.Direction, _sortSet.ByName);
            });
        }


        /// <summary>
        /// The sort name is looked up on IssueModelView first, then on PdfPage, where it is reached
        /// through "OriginalModel.PageModel.". If neither has the property, the view is left
        /// unsorted, because the old sort descriptions are cleared regardless.
        /// </summary>
        private void Sort(System.Windows.Forms.SortOrder direction, string filterName)
        {
            IsSortButtonOpened = false;
            var sortProperty = typeof(IssueModelView).GetProperty(filterName);
            var isPageProperty = false;
            if (sortProperty == null)
            {
                isPageProperty = true;
                sortProperty = typeof(PdfPage).GetProperty(filterName);
            }

            ColView.SortDescriptions.Clear();
            string prefix = isPageProperty ? "OriginalModel.PageModel." : "";
            if (sortProperty != null)
            {
                string propName = prefix + sortProperty.Name;
                // The SortOrder name is converted to ListSortDirection, with Ascending passed as
                // the fallback. For example, Descending maps to Descending.
                ColView.SortDescriptions.Add(new SortDescription(propName, direction.ToString().ToEnum(ListSortDirection.Ascending)));
            }
        }




        #endregion Filtering And Sorting

        #region Clean

        public string ToolTip
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// The token is cancelled first, and the detail panel shares it. Children are snapshotted,
        /// cleared and then cleaned one by one. Afterwards FilteredIssues and ColView are null, so
        /// any later call that uses them will fail.
        /// </summary>
        public override void Clean()
        {
            Token.Cancel();

            LastFilterViewModel = null;
            var collection = Children.ToList();
            Children.Clear();
            collection.ForEach(o => o.Clean());
            SelectedModel?.Clean();
            SelectedModel = null;
            base.Clean();
            FilteredIssues.Clear();
            FilteredIssues = null;
            Children.ClearAllItems();
            if (issueDetailView != null)
            {
                issueDetailViewModel.Terminate();
                issueDetailView.Loaded -= IssueDetailView_Loaded;
            }
            issueDetailViewModel = null;
            issueDetailView = null;
            ColView = null;
        }

        /// <summary>
        /// Removes any group render, cleans the selected issue's platform render, and clears the
        /// selection.
        /// </summary>
        internal void ClearRender()
        {
            ClearGroupRender();
            SelectedModel?.Platform_RenderClean();
            SelectedModel = null;
        }
        #endregion Clean

        /// <summary>
        /// Static, so every instance shares the sort model created by the first SetupFilterView
        /// call.
        /// </summary>
        public static SortViewModel LastSortViewModel { get; set; }
        /// <summary>
        /// Null until SetupFilterView runs. AddCurrentViewToFilter checks for this, but
        /// CreateFilterPredicate does not.
        /// </summary>
        public FilterViewModel LastFilterViewModel { get; set; }
        public double VisibleCount
        {
            get { return GetValue<double>(); }
            set { SetValue(value); }
        }
        /// <summary>
        /// Set once in the constructor and cleared by Clean. The detail panel filters and sorts
        /// through this same default view.
        /// </summary>
        public ICollectionView ColView { get; private set; }
    }
}
