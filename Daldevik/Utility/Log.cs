/*
 * Appends timestamped lines to one log file per process run, opened lazily under the settings
 * folder's Log subfolder with a GUID name. LogException and Message format a line with its
 * severity and pass it to Write, which skips NoLog entries and starts a new file after any write
 * failure.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Runtime.CompilerServices;

namespace Daldevik.Utility
{
    public static class Log
    {
        /// <summary>
        /// Shared writer; null until the first logged line, and again after a failure.
        /// </summary>
        static StreamWriter sw;
        public static void LogException(this System.Exception ex, Severity level, string header = "Undefined Exception", DebugLog logstate= DebugLog.Release)
        {
            Write($"[{level}]:\t{header}\t{ex}",logstate);
            Globals.Break();
        }
        public static void LogException(this System.Exception ex)
        {
            // Delegates to the full overload, which already calls Globals.Break, so Break runs
            // twice on this path.
            ex.LogException(Severity.Warning, "Undefined Exception", DebugLog.Release);
            Globals.Break();
        }
        public static void Message(Severity level, string message, DebugLog logstate = DebugLog.Debug)
        {
            Write($"[{level}] : {message}",logstate);
        }

        [DebuggerStepThrough]
        static void Write(string msg, DebugLog logstate)
        {
            if (logstate == DebugLog.NoLog) return;
            try
            {
                if (sw == null)
                {
                    string logFolder = Path.Combine(FileUtility.GetApplicationSettingsFolder(), "Log\\");
                    Directory.CreateDirectory(logFolder);
                    // A GUID file name gives each run its own file; AutoFlush below pushes every
                    // line to disk as it is written.
                    sw = new StreamWriter(logFolder + Guid.NewGuid().ToString() + ".dat");
                    sw.AutoFlush = true;
                    sw.WriteLine($"Logging:\t{"MelbeNix"} Application\r\nVersion:\t{Assembly.GetExecutingAssembly().GetName().Version}\r\nTime:\t{DateTime.Now}");
                }
                // A disposed stream reports false here, so lines are dropped rather than written.
                if (sw.BaseStream.CanSeek)
                    sw.WriteLine($"[{logstate}]:{DateTime.Now}: {msg}");
            }
            catch (Exception )
            {

                // Disposing and clearing the writer makes the next call start a fresh file.
                sw?.Dispose();
                sw = null;
            }
        }
    }
}
