using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Daldevik.Utility.Extensions
{
    /// <summary>
    /// Top-level window helpers (user32). Window handles exist only on Windows; elsewhere the
    /// helpers do nothing.
    /// </summary>
    public static class WindowsEx
    {
        static readonly bool s_isWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

        delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
        static extern IntPtr NativeGetForegroundWindow();

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        static extern bool NativeSetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        static extern bool EnumWindows(EnumWindowsProc callback, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int maxCount);

        const int SW_RESTORE = 9;

        public static IntPtr GetForegroundWindow()
        {
            return s_isWindows ? NativeGetForegroundWindow() : IntPtr.Zero;
        }

        public static bool SetForegroundWindow(IntPtr hWnd)
        {
            return s_isWindows && NativeSetForegroundWindow(hWnd);
        }

        /// <summary>
        /// Restores the window if it is minimised and makes it the foreground window.
        /// </summary>
        public static void BringWindowToFront(this IntPtr hWnd)
        {
            if (!s_isWindows || hWnd == IntPtr.Zero)
                return;
            if (IsIconic(hWnd))
                ShowWindow(hWnd, SW_RESTORE);
            NativeSetForegroundWindow(hWnd);
        }

        /// <summary>
        /// Sends keys (SendKeys syntax, e.g. "{ESC}") to the first top-level window whose title
        /// contains windowTitle, to close the dialog it shows.
        /// </summary>
        public static void KillDialog(string keys, string windowTitle)
        {
            if (!s_isWindows)
                return;
            IntPtr target = IntPtr.Zero;
            var title = new StringBuilder(512);
            EnumWindows((hWnd, lParam) =>
            {
                title.Clear();
                GetWindowText(hWnd, title, title.Capacity);
                if (title.ToString().IndexOf(windowTitle, StringComparison.OrdinalIgnoreCase) < 0)
                    return true;
                target = hWnd;
                return false;
            }, IntPtr.Zero);
            if (target == IntPtr.Zero)
                return;
            NativeSetForegroundWindow(target);
            System.Windows.Forms.SendKeys.SendWait(keys);
        }
    }
}
