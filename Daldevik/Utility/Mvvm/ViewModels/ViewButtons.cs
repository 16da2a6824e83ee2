using System;
using System.ComponentModel;
using System.Linq;

namespace Daldevik.Utility.Mvvm.ViewModels
{
    /// <summary>
    /// Icon choice for message dialogs.
    /// </summary>
    public enum MessageIcon
    {
        Information,
        Question,
        Error,
        Warning
        ,InternetConnectionError
    }

    /// <summary>
    /// Create new View Buttons group as flags for each buttons that need to be known by the view that will use it
    /// </summary>
    [Flags]
    public enum ViewButtons
    {
        #region Binding
        /// <summary>
        /// This binds "Cancel" command according to its command name
        /// </summary>
        Cancel = 0x01,
        
        /// <summary>
        /// This binds "Ignore" command according to its command name
        /// </summary>
        Ignore = 0x02,

        /// <summary>
        /// This binds "Close" command according to its command name
        /// </summary>
        Close = 0x04,

        /// <summary>
        /// This binds "No" command according to its command name
        /// </summary>
        No = 0x08,

        /// <summary>
        /// This binds "Yes" command according to its command name
        /// </summary>
        Yes = 0x10,

        /// <summary>
        /// This binds "Ok" command according to its command name
        /// </summary>
        OK = 0x20,

        /// <summary>
        /// This binds "Copy" command according to its command name
        /// </summary>
        Copy = 0x40,

        /// <summary>
        /// Import and merge saved issues from current active project
        /// </summary>
        [Description("From Project")]
        FromProject = 0x080,

        /// <summary>
        /// Import and add saved issues from the server to the current loaded issues
        /// </summary>
        [Description("From Server")]
        FromServer = 0x100
        #endregion
    };
}
