/*
 * Holds the sort choices for the issue list: a list of sort-by fields and a list of directions.
 * Each choice is a ViewModel whose Message is a key and whose Title is a caption. A SortSettings
 * record holds the chosen field and direction and is persisted as JSON in Settings, one entry per
 * platform type. Init fills both lists and then loads the stored settings. Copy carries selections
 * and settings over from another instance, and SetDefault selects issue number ascending and saves
 * that.
 */
using Daldevik.Core.Mvvm.Models;
using Daldevik.Core.Mvvm.ModelViews;
using Daldevik.Database.Abstracts;
using Daldevik.Utility;
using Daldevik.Utility.Extensions;
using Daldevik.Utility.Mvvm;
using Daldevik.Utility.Mvvm.ModelViews;
using Daldevik.Utility.Mvvm.ViewModels;
using Microsoft.VisualStudio.PlatformUI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Input;
using DelegateCommand = Microsoft.VisualStudio.PlatformUI.DelegateCommand;


namespace Daldevik.Core.Mvvm.ViewModels
{
    public class SortViewModel : ViewModel
    {
        public ICommand SetDefaultCommand
        {
            get => GetValue<ICommand>("SetDefault");
            set => SetValue(value, "SetDefault");
        }

        /// <summary>
        /// First throws if the lists are not yet filled by Init; like the null case below, the
        /// error is logged as critical.
        /// </summary>
        public void SetDefault()
        {
            try
            {
                SortFilterParameters.First(o => o.Message == nameof(IssueModelView.IssueNumber)).Selected = true;
                SortOrderItems.First(o => o.Message == nameof(SortOrder.Ascending)).Selected = true;
                StoredSortSettings.ByName = nameof(IssueModelView.IssueNumber);
                StoredSortSettings.Direction = SortOrder.Ascending;
                // StoredSortSettings is null when Load failed or Init has not run. In that case
                // the lines above throw and the exception is logged.
                StoredSortSettings.Save();

            }
            catch (Exception ex)
            {
                Log.LogException(ex, Severity.Critical, "Error {SetDefault}", DebugLog.Release);
            }
        }

        /// <summary>
        /// Filled only by Init, which appends, so each call adds another set of items.
        /// </summary>
        public ObservableRangeCollection<ViewModel> SortFilterParameters { get; set; } = new();
        public ObservableRangeCollection<ViewModel> SortOrderItems { get; set; } = new();


        public SortViewModel() : base()
        {
            SetDefaultCommand = new DelegateCommand(SetDefault);
        }


        /// <summary>
        /// The lists are filled before loading. StoredSortSettings ends up null whenever Load
        /// fails.
        /// </summary>
        public override void Init(AbsCore model)
        {
            base.Init(model);
            InitializeSortBy();
            InitializeSortOrder();
            StoredSortSettings = SortSettings.Load();
        }

        private void InitializeSortOrder()
        {
            var sortOrders = Enum.GetValues(typeof(SortOrder)).Cast<SortOrder>();
            // Starting at 1 skips the first value that GetValues returns. For
            // System.Windows.Forms.SortOrder this is None, leaving Ascending and Descending.
            for (int i = 1; i < sortOrders.Count(); i++)
            {
                SortOrder order = sortOrders.ElementAt(i);
                ViewModel itemViewModel = new ViewModel();
                itemViewModel.Message = order.ToString();
                itemViewModel.Title = itemViewModel.Message;
                SortOrderItems.Add(itemViewModel);
            }
        }

        private void InitializeSortBy()
        {
            // Picks three IssueModelView properties and two PdfPage properties by name and orders
            // them by property name: DisplayDate, DisplaySubject, IssueNumber, SheetName,
            // SheetNumber. Each must carry a DisplayNameAttribute, otherwise reading DisplayName
            // throws.
            List<PropertyInfo> properties = typeof(IssueModelView).GetProperties().Where(o => new List<string>() { nameof(IssueModelView.IssueNumber), nameof(IssueModelView.DisplaySubject), nameof(IssueModelView.DisplayDate) }.Contains(o.Name)).ToList();
            properties.AddRange(typeof(PdfPage).GetProperties().Where(o => new List<string> { nameof(PdfPage.SheetName), nameof(PdfPage.SheetNumber) }.Contains(o.Name)));
            properties = properties.OrderBy(o => o.Name).ToList();
            for (int i = 0; i < properties.Count(); i++)
            {
                PropertyInfo property = properties.ElementAt(i);
                ViewModel itemViewModel = new ViewModel();
                itemViewModel.Title = property.GetCustomAttribute<DisplayNameAttribute>().DisplayName;
                // The property name is the key that SetDefault and Copy match on.
                itemViewModel.Message = property.Name;
                SortFilterParameters.Add(itemViewModel);
            }
        }

        public SortSettings StoredSortSettings { get; set; }

        /// <summary>
        /// Matches items by Message and copies their Selected flags. It then assigns the same
        /// SortSettings object, so later changes made through either instance are seen by both.
        /// </summary>
        internal void Copy(SortViewModel lastSortViewModel)
        {
            foreach (ViewModel order in lastSortViewModel.SortOrderItems)
            {
                foreach (ViewModel currentOrder in SortOrderItems)
                {
                    if (currentOrder.Message == order.Message)
                    {
                        currentOrder.Selected = order.Selected;
                    }
                }
            }

            foreach (ViewModel sortfilter in lastSortViewModel.SortFilterParameters)
            {
                foreach (ViewModel currentSortfilter in SortFilterParameters)
                {
                    if (currentSortfilter.Message == sortfilter.Message)
                    {
                        currentSortfilter.Selected = sortfilter.Selected;
                    }
                }
            }
            StoredSortSettings = lastSortViewModel.StoredSortSettings;
        }

        public class SortSettings
        {
            /// <summary>
            /// Stamped onto Version on each Save; Load does not read it back.
            /// </summary>
            private const int SETTINGSVERSION = 1;


            public string ByName { get; set; }
            public SortOrder Direction { get; set; }
            public int Version { get; set; }
            /// <summary>
            /// Reads the JSON stored for the current platform type. A missing key or invalid JSON
            /// is logged and yields null.
            /// </summary>
            public static SortSettings Load()
            {
                try
                {

                    var da = Settings.Instance.SortDic[Globals.PlatformType];
                    SortSettings settings = JsonConvert.DeserializeObject<SortSettings>(da);


                    return settings;
                }
                catch (Exception ex)
                {
                    Log.LogException(ex, Severity.Critical, "Undefined Exception", DebugLog.Release);
                }

                return null;
            }

            /// <summary>
            /// Stamps the version, serializes the public properties and writes the result into the
            /// per-platform dictionary, then persists all settings.
            /// </summary>
            public void Save()
            {
                Version = SETTINGSVERSION;
                var jsonSettings = JsonConvert.SerializeObject(this);
                Settings.Instance.SortDic[Globals.PlatformType] = jsonSettings;
                Settings.Instance.SaveSettings();
            }
        }

    }
}
