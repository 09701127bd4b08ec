// Replaces Utils.SolutionEditorBitmapScope.UpdateOutline (task helpers): runs a task unawaited and hands its failure to a handler; only this member.
using System;
using System.Threading.Tasks;

namespace Utils
{
    public partial class SolutionEditorBitmapScope
    {
        /// <summary>
        /// Lets the task run on unawaited; if it faults, each of its exceptions goes to the handler.
        /// </summary>
        public static void UpdateOutline(Task task, Action<Exception> onError)
        {
            task.ContinueWith(done =>
            {
                if (!done.IsFaulted || onError == null)
                    return;
                foreach (var ex in done.Exception.Flatten().InnerExceptions)
                    onError(ex);
            }, TaskContinuationOptions.ExecuteSynchronously);
        }
    }
}
