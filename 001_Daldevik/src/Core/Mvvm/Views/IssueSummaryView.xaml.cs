using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Daldevik.Core.Mvvm.Models;
using Daldevik.Core.Mvvm.ViewModels;
using Daldevik.Mvvm.Views;
using Daldevik.Utility;
using Daldevik.Utility.Extensions;
using Microsoft.VisualStudio.PlatformUI;
using Autodesk.AutoCAD;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

namespace Daldevik.Core.Mvvm.Views
{
    public partial class IssueSummaryView : UserControl
    {
        public IssueSummaryViewModel ViewModel => this.DataContext as IssueSummaryViewModel;
        public IssueSummaryView()
        {
            WpfUtil.LoadResources(this);
            InitializeComponent();
            this.Loaded += IssueSummaryView_Loaded;
        }

        ~IssueSummaryView()
        {
        }

        /// <summary>
        /// Detaches itself so recent projects load only on the first Loaded, not on every re-show.
        /// </summary>
        public void IssueSummaryView_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= IssueSummaryView_Loaded;
            LoadRecentProjects();

            ViewModel.Platform_IssueSummeryLoaded();
        }

        private void LoadRecentProjects()
        {
            // The history is stored per platform as a JSON string; empty or null means no recent
            // projects.
            var projectHistory = Core.Mvvm.Models.Settings.Instance.ProjectsHistory[Globals.PlatformType];
            if (!string.IsNullOrEmpty(projectHistory))
            {
                // Newest first by ProjectTime, so AddRecentProject receives them in that order.
                foreach (var fp in projectHistory.JDeserialize<IEnumerable<FlProject>>()
                                         .OrderByDescending(o => o.ProjectTime))
                {
                    this.ViewModel.AddRecentProject(fp);
                }
            }
        }

        private void CloseApp(object sender, RoutedEventArgs e)
        {
            MainPage.Instance.ClearMainPage();
        }
    }
}
