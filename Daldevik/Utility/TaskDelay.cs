using System.Threading.Tasks;

namespace Daldevik.Utility
{
    public static class TaskDelay
    {
        /// <summary>
        /// Lets the task run on without waiting for it: returns a completed task at once, and a
        /// later fault of the task is logged.
        /// </summary>
        public static Task DontWait(Task task)
        {
            task.ContinueWith(t => t.Exception.LogException(), TaskContinuationOptions.OnlyOnFaulted);
            return Task.CompletedTask;
        }
    }
}
