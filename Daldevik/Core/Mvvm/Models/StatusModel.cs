/*
 * Holds the issue colour strings and the issue status enum.
 */
using Daldevik.Database.SQLite;
using SQLite;
using System.ComponentModel;

namespace Daldevik.Core.Mvvm.Models
{
    public static class IssueColors
    {
        #region Binding
        /// <summary>
        /// Colours use #RRGGBB or #AARRGGBB hex form; the eight-digit ones begin with FF, so they
        /// are fully opaque.
        /// </summary>
        public const string OPEN                     = "#F79E02";
        public const string COMPLETED                = "#0074E1";
        public const string OTHER                    = "#FF707070";
        public const string ACCEPTED                 = "#FF006400";
        public const string REJECTEDCANCELLED        = "#FFFF0000";
        #endregion
    }

    /// <summary>
    /// StoreAsText makes SQLite store the member name instead of its number; Unmarked and Marked
    /// share the Open description.
    /// </summary>
    [StoreAsText]
    public enum StatusEnum
    {
        #region Binding
        [Description("Open")]
        Open = 0,

        [Description("Accepted")]
        Accepted = 1,

        [Description("Rejected")]
        Rejected = 2,

        [Description("Completed")]
        Completed = 3,

        [Description("Cancelled")]
        Cancelled = 4,

        [Description("Open")]
        Unmarked = 5,

        [Description("Open")]
        Marked = 6,

        [Description("Other")]
        Other = 7,
        #endregion
    }    
}
