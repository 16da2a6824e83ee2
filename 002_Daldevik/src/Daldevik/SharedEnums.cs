namespace Daldevik
{
    public enum Platform
    {
        /// <summary>
        /// The values are explicit, so existing entries can be renamed but must keep their numbers.
        /// </summary>
        SA = 0,
        REVIT = 1,
        ACAD = 2,
        NONE = 3   
    }
    /// <summary>
    /// Info values come first and critical values after them, with order rising by severity.
    /// </summary>
    public enum Severity
    {
        #region Info
        UI_ScilentInfo = -1,
        UI_Info,

        AllGood,
        #endregion

        #region Critical
        Neutral, 
        Warning,
        NotAllowed,
        Critical,
        UI_Critical
        #endregion
    }
}
