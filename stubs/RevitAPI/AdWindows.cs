// Stand-in for the Revit API's AdWindows names (Autodesk.Windows.ComponentManager and the InfoCenter palette,
// Autodesk.Internal.InfoCenter.ResultItem): the main window handle and balloons, which are recorded.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Autodesk.Internal.InfoCenter;

namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        /// <summary>The host's main window (the current process's main window unless a host sets another).</summary>
        public static IntPtr ApplicationWindow { get; set; } = MainWindowOfProcess();

        public static InfoCenterPaletteManager InfoCenterPaletteManager { get; } = new InfoCenterPaletteManager();

        static IntPtr MainWindowOfProcess()
        {
            try
            {
                return Process.GetCurrentProcess().MainWindowHandle;
            }
            catch (Exception)
            {
                return IntPtr.Zero;
            }
        }
    }

    public class InfoCenterConfiguration
    {
        /// <summary>Seconds a balloon stays.</summary>
        public int BalloonDisplayPeriod { get; set; } = 5;
        /// <summary>Opacity in percent.</summary>
        public int BalloonTransparency { get; set; } = 100;
    }

    public class InfoCenterPaletteManager
    {
        readonly List<ResultItem> _balloons = new List<ResultItem>();

        internal InfoCenterPaletteManager() { }

        public InfoCenterConfiguration Configuration { get; } = new InfoCenterConfiguration();

        /// <summary>Stand-in hook: the balloons shown so far.</summary>
        public IList<ResultItem> ShownBalloons => _balloons.AsReadOnly();

        public void ShowBalloon(ResultItem resultItem) => _balloons.Add(resultItem);
    }
}

namespace Autodesk.Internal.InfoCenter
{
    public class ResultItem
    {
        public string Title { get; set; }
    }
}
