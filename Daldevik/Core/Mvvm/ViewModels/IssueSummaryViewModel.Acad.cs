/*
 * Adds the AutoCAD-specific behaviour of the issue summary view model and routes each platform
 * hook to its AutoCAD or Revit version based on Globals.PlatformType. Initialization sets the
 * layout caption, command setup adds nothing for AutoCAD, copying reads the current layout name
 * into the clipboard, and the loaded hook adjusts the view's layout. Any other platform type
 * matches no switch case, so these hooks do nothing there.
 */
namespace Daldevik.Core.Mvvm.ViewModels {
    using Acad.Core.ACAD;
    using ClosedXML.Excel;
    using Daldevik.Core.Mvvm.Models;
    using Daldevik.Core.Mvvm.ModelViews;
    using Daldevik.Core.Mvvm.Views;
    using Daldevik.Core.Mvvm.Views.Component;
    using Daldevik.Database.Models;
    using Daldevik.Utility;
    using Daldevik.Utility.Extensions;
    using Daldevik.Utility.Mvvm;
    using Daldevik.Utility.Mvvm.ModelViews;
    using Daldevik.Utility.Mvvm.ViewModels;
    using Microsoft.VisualStudio.PlatformUI;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Timers;
    using System.Windows;
    using System.Windows.Input;
    using RelayCommand = Microsoft.VisualStudio.PlatformUI.DelegateCommand;
    using Sync = MelbeNix.Sync;

    public partial class IssueSummaryViewModel : ViewModel {
        private void Platform_Initialize_Acad() {
            // Set once when Platform_Initialize runs on AutoCAD.
            SheetLayoutName = "Copy Layout Name";
        }

        /// <summary>
        /// Empty, so on AutoCAD Platform_SetupCommands adds nothing beyond the shared commands.
        /// </summary>
        private void Platform_SetupCommands_Acad() {
        }

        private void Platform_CopySheetTitle_Acad() {
            var adm = new ACADManager();
            // If the name comes back null or empty, the clipboard is left as it was and no status
            // note appears.
            var layoutName = adm.CopyCurrentViewSheetName();
            if(!string.IsNullOrEmpty(layoutName)) {
                Clipboard.SetText(layoutName);
                SetStatusNote("View Name copied");
            }
        }

        /// <summary>
        /// Triggers when the UI layout has been updated
        /// </summary>
        internal void Platform_IssueSummeryLoaded_Acad() {
            // The cast below throws if UiView is not an IssueSummaryView, so this must run only
            // after that view is attached.
            SAVisibility = Visibility.Collapsed;
            var ovw = (IssueSummaryView)UiView;
            // Auto sizes the first grid column to its content rather than a fixed or star width.
            ovw.gridparent.ColumnDefinitions [ 0 ].Width = GridLength.Auto;
        }

        #region Platform
        private void Platform_Initialize() {
            // Each hook below uses the same switch, so an unlisted platform falls through
            // silently.
            switch(Globals.PlatformType) {
                case Platform.ACAD: Platform_Initialize_Acad(); break;
                case Platform.REVIT: Platform_Initialize_Revit(); break;
            }
        }

        private void Platform_SetupCommands() {
            switch(Globals.PlatformType) {
                case Platform.ACAD: Platform_SetupCommands_Acad(); break;
                case Platform.REVIT: Platform_SetupCommands_Revit(); break;
            }
        }

        /// <summary>
        /// The standalone app has no host view whose name could be copied.
        /// </summary>
        private void Platform_CopySheetTitle() {
            switch(Globals.PlatformType) {
                case Platform.ACAD: Platform_CopySheetTitle_Acad(); break;
                case Platform.REVIT: Platform_CopySheetTitle_Revit(); break;
            }
        }

        /// <summary>
        /// The standalone app keeps its own parts (SAVisibility) and the column widths of its view.
        /// </summary>
        internal void Platform_IssueSummeryLoaded() {
            switch(Globals.PlatformType) {
                case Platform.ACAD: Platform_IssueSummeryLoaded_Acad(); break;
                case Platform.REVIT: Platform_IssueSummeryLoaded_Revit(); break;
            }
        }
        #endregion
    }
}
