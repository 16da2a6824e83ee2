using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Daldevik.Utility.Extensions.EventsEx
{
    /// <summary>
    /// Last-chance handlers that MainPage hooks to the app domain, the task scheduler and its
    /// dispatcher: each logs the exception, and the task and dispatcher ones mark it handled so
    /// the host keeps running.
    /// </summary>
    public static class ExceptionHandler
    {
        public static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            (e.ExceptionObject as Exception)?.LogException(Severity.Critical, "Unhandled Exception");
        }

        public static void UnobservedException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            e.Exception.LogException(Severity.Critical, "Unobserved Task Exception");
            e.SetObserved();
        }

        public static void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            e.Exception.LogException(Severity.Critical, "Dispatcher Unhandled Exception");
            e.Handled = true;
        }
    }
}
