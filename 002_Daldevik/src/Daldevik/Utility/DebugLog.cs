using System.Windows.Automation.Peers;

namespace Daldevik.Utility
{
    /// <summary>
    /// Tells whether a log entry applies to debug or release builds.
    /// </summary>
    public enum DebugLog
    {
        Debug,
        Release
    }
}
