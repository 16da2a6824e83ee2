namespace Daldevik.Core.Mvvm.Models
{
    /// <summary>
    /// ARGB or RGB hex colour strings for each status group.
    /// </summary>
    public static class IssueColors
    {
        public const string OPEN = "#F79E02";
        public const string COMPLETED = "#0074E1";
        public const string OTHER = "#FF707070";
        public const string ACCEPTED = "#FF006400";
        public const string REJECTEDCANCELLED = "#FFFF0000";
    }
}
