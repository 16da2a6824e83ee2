using System;
using System.Linq;
using System.Windows.Forms;
using Daldevik.Core.Mvvm.Models;
using Newtonsoft.Json;
using Xunit;
using SortSettings = Daldevik.Core.Mvvm.ViewModels.SortViewModel.SortSettings;

namespace Daldevik.Tests.Core
{
    /// <summary>
    /// Settings.SaveSettings and LoadSettings name MainPage (WPF) and so cannot load under Mono; the settings
    /// file is written and read here with the same JsonConvert calls they make.
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public void SavedSettingsGiveBackTheFilterAndSortOfTheHost()
        {
            Globals.PlatformType = Platform.REVIT;
            var settings = new Settings();
            var done = StatusModel.UpgradeFromEnum(StatusEnum.Completed);
            done.FilterChecked = true;
            settings.FilterDic[Platform.REVIT] = JsonConvert.SerializeObject(new FilterSettings { Version = 2, Assignee = "Bob", StatusModels = { done }, IssueTypes = { IssueTypeEnum.Draw } });
            settings.SortDic[Platform.REVIT] = "{\"ByName\":\"DisplayDate\",\"Direction\":2}";
            Settings.Instance = JsonConvert.DeserializeObject<Settings>(JsonConvert.SerializeObject(settings));

            var filter = FilterSettings.Load();
            Assert.Equal(("Bob", IssueTypeEnum.Draw), (filter.Assignee, filter.IssueTypes.Single()));
            Assert.Equal(done, filter.StatusModels.Single());
            Assert.True(filter.StatusModels.Single().FilterChecked);
            var sort = SortSettings.Load();
            Assert.Equal(("DisplayDate", SortOrder.Descending), (sort.ByName, sort.Direction));
            Assert.Equal((7, 3.0, true, false), (Settings.Instance.Version, Settings.Instance.ZoomScale, Settings.Instance.WindowStateDic[Platform.REVIT], Settings.Instance.WindowStateDic[Platform.SA]));
        }

        [Fact]
        public void NoEntryForTheHostGivesNoFilterOrSortAndTempProjectsAreNotRecorded()
        {
            Globals.PlatformType = Platform.NONE;
            Settings.Instance = new Settings();
            Assert.Null(FilterSettings.Load());
            Assert.Null(SortSettings.Load());
            Assert.Null(Settings.Instance.StoreRecentPath("/home/u/TEMP/project.mx"));
        }

        [Fact]
        public void StatusesCompareByLevelAndGroupAndCloneDeep()
        {
            var marked = StatusModel.UpgradeFromEnum(StatusEnum.Marked);
            Assert.Equal(("Marked", "Open", "#F79E02", "Marked"), (marked.Name, marked.Level, marked.Color, marked.ToString()));
            var cancelled = StatusModel.UpgradeFromEnum(StatusEnum.Cancelled);
            Assert.Equal(("Cancelled", "#FFFF0000"), (cancelled.Level, cancelled.Color));
            Assert.Equal(new StatusModel(), marked);
            Assert.NotEqual(new StatusModel { Group = "Quality" }, new StatusModel());

            var custom = new StatusModel { Name = "Checked", Level = "Ok", Group = "Quality", GroupKey = "QA", StateDate = new DateTime(2020, 1, 1) };
            Assert.Equal("Quality - Checked", custom.ToString());
            var clone = custom.Clone();
            clone.Name = "Changed";
            Assert.Equal(("Checked", "Ok", "QA"), (custom.Name, clone.Level, clone.GroupKey));
            Assert.True(clone.StateDate > custom.StateDate);
        }
    }
}
