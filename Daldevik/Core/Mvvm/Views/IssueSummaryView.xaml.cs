/*
 * Code-behind for the start page listing recent projects. On its first Loaded it reads this
 * platform's project history from settings as JSON, adds each FlProject to the view model, and
 * then tells the view model the summary has loaded. Close shuts the hosting window.
 */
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

        public void IssueSummaryView_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing makes this run once; a later Loaded, such as after the control is
            // re-added to the tree, would otherwise add the recent projects a second time.
            this.Loaded -= IssueSummaryView_Loaded;
            LoadRecentProjects();

            // Called only after the recent projects are already in the view model.
            ViewModel.Platform_IssueSummeryLoaded();
        }

        private void LoadRecentProjects()
        {
            var projectHistory = Core.Mvvm.Models.Settings.Instance.ProjectsHistory[Globals.PlatformType];
            // A null or empty history adds nothing, and the loaded notification still follows.
            if (!string.IsNullOrEmpty(projectHistory))
            {
                // Oldest first by ProjectTime: AddRecentProject inserts each at index 1, so the
                // newest ends on top.
                foreach (var fp in projectHistory.JDeserialize<IEnumerable<FlProject>>()
                                         .OrderBy(o => o.ProjectTime))
                {
                    this.ViewModel.AddRecentProject(fp);
                }
            }
        }

        /// <summary>
        /// The standalone app's Close: closes its window, whose Closing clears the page.
        /// </summary>
        private void CloseApp(object sender, RoutedEventArgs e)
        {
            // Window.GetWindow finds the window that hosts this control.
            Window.GetWindow(this).Close();
        }
    }
}
