/*
 * Wraps a native window handle as a WinForms IWin32Window so WinForms dialogs can be given an
 * owner, and maps a handle back to its WPF Window.
 */
using System;

namespace Daldevik.Utility
{
    class WindowHandler : System.Windows.Forms.IWin32Window
    {
        public IntPtr Handle { get; internal set; }
        public WindowHandler(IntPtr hWnd)
        {
            this.Handle = hWnd;
        }

        public static System.Windows.Window GetWindow(IntPtr handle)
        {
            // The handle must belong to a WPF HwndSource, otherwise FromHwnd yields null and the
            // property access throws; a root visual that is not a Window gives null.
            return System.Windows.Interop.HwndSource.FromHwnd(handle).RootVisual as System.Windows.Window;
        }
    }
}
