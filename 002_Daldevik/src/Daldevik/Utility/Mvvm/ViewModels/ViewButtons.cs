using System;
using System.ComponentModel;

namespace Daldevik.Utility.Mvvm.ViewModels
{
    /// <summary>
    /// Flags, so a dialog can show any combination of buttons.
    /// </summary>
    [Flags] public enum ViewButtons
    {
        Cancel = 0x0001,
        Ignore = 0x0002,
        Close = 0x0004,
        No = 0x0008,
        Yes = 0x0010,
        OK = 0x0020,
        Copy = 0x0040,
        [Description("From Project")]
        FromProject = 0x0080,
        [Description("From Server")]
        FromServer = 0x0100
    }
}
