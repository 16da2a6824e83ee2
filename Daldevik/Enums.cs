/*
 * Declares the platform, severity and debug-log options.
 */
namespace Daldevik
{
    public enum Platform
    {
        #region BINDING
        SA,
        REVIT,
        ACAD,
        NONE
        #endregion
    }

    public enum Severity 
    {
        #region Binding
        /// <summary>
        /// Starting at -1 makes UI_Info 0 and AllGood 1, and so on up to UI_Critical at 6.
        /// </summary>
        UI_ScilentInfo = -1,

        UI_Info,
        AllGood,
        Neutral,
        Warning,
        NotAllowed,
        Critical,
        UI_Critical
        #endregion
    }
}

namespace Daldevik.Utility
{
    public enum DebugLog
    {
        #region Binding
        Debug,
        Release,
        NoLog
        #endregion DEFINES
    }
}
