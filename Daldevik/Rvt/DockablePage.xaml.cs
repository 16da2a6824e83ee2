/*
 * Hosts the add-in's main page in a Revit dockable pane. SetInitialDockingParameters stores the
 * position, floating rectangle and tab target in static fields. SetupDockablePane reads those
 * fields when Revit asks for the pane's initial state, so they must be set before the pane is
 * registered. The constructor records itself in Instance, which RefreshView uses to swap in a
 * fresh MainPage.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Autodesk.Revit.UI;
using Daldevik.Mvvm.Views;
using Rectangle = Autodesk.Revit.DB.Rectangle;

namespace Daldevik.Rvt
{
    using Autodesk.Revit.UI;

    /// <summary>
    /// Логика взаимодействия для DockablePage.xaml
    /// </summary>
    public partial class DockablePage : Page, IDockablePaneProvider
    {
        /// <summary>
        /// Holds the last constructed page; RefreshView throws if no page has been created yet.
        /// </summary>
        public static Page Instance = null;
        private static DockPosition _position = DockPosition.Right;
        private static int _left = 1;
        private static int _right = 1;
        private static int _top = 1;
        private static int _bottom = 1;
        /// <summary>
        /// Guid.Empty means no tab target and becomes a null pane id.
        /// </summary>
        private static Guid _targetId = Guid.Empty;

        public DockablePage()
        {
            Instance = this;
            
            InitializeComponent();
        }

        /// <summary>
        /// Replaces the whole content with a new MainPage, then forces layout and redraw through
        /// MainPage.Instance.
        /// </summary>
        public static void RefreshView()
        {
            var mainPage = new Daldevik.Mvvm.Views.MainPage();
            Instance.Content = mainPage;           
            MainPage.Instance.UpdateLayout();
            MainPage.Instance.InvalidateVisual();
        }

        public static void SetInitialDockingParameters(int left, int right, int top, int bottom, DockPosition position, Guid targetId)
        {
            _position = position;
            _left = left;
            _right = right;
            _top = top;
            _bottom = bottom;
            _targetId = targetId;
        }

        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.FrameworkElement = this as System.Windows.FrameworkElement;

            data.InitialState = new DockablePaneState();

            data.InitialState.MinimumWidth = 260;
            data.InitialState.DockPosition = _position;
            DockablePaneId targetPaneId = _targetId.Equals(Guid.Empty)
                ? null
                : new DockablePaneId(_targetId);
            // TabBehind is set only for Tabbed and the floating rectangle only for Floating; other
            // positions ignore both values.
            if (_position == DockPosition.Tabbed)
                data.InitialState.TabBehind = targetPaneId;

            if (_position == DockPosition.Floating)
                data.InitialState.SetFloatingRectangle(new Rectangle(_left, _top, _right, _bottom));
        }
    }
}
