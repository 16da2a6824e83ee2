using System.ComponentModel;
using Daldevik.Database.SQLite;

namespace Daldevik.Core.Mvvm.Models
{
    /// <summary>
    /// Enum for statuses for markup object
    /// </summary>
    [StoreAsText]
    public enum StatusEnum
    {
        [Description("Open")]
        Open,
        [Description("Accepted")]
        Accepted,
        [Description("Rejected")]
        Rejected,
        [Description("Completed")]
        Completed,
        [Description("Cancelled")]
        Cancelled,
        /// <summary>
        /// Unmarked and Marked are shown as "Open" like Open.
        /// </summary>
        [Description("Open")]
        Unmarked,
        [Description("Open")]
        Marked,
        [Description("Other")]
        Other
    }
}
