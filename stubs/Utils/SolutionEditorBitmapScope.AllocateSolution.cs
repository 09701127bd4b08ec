// Replaces Utils.SolutionEditorBitmapScope.AllocateSolution (task helpers): hands a task's failure to a handler; only this member.
using System;
using System.Threading.Tasks;

namespace Utils
{
    public partial class SolutionEditorBitmapScope
    {
        /// <summary>
        /// Returns a task that ends when the given one ends; if it faulted, each of its exceptions is
        /// passed to the handler instead of being thrown.
        /// </summary>
        public static Task AllocateSolution(Task task, Action<Exception> onError)
        {
            return task.ContinueWith(done => ReportFault(done, onError), TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>
        /// As above; the returned task gives the result, or the default value when the given task
        /// faulted or was cancelled.
        /// </summary>
        public static Task<T> AllocateSolution<T>(Task<T> task, Action<Exception> onError)
        {
            return task.ContinueWith(done =>
            {
                ReportFault(done, onError);
                return done.Status == TaskStatus.RanToCompletion ? done.Result : default(T);
            }, TaskContinuationOptions.ExecuteSynchronously);
        }

        private static void ReportFault(Task done, Action<Exception> onError)
        {
            if (done.IsFaulted && onError != null)
            {
                foreach (Exception exception in done.Exception.Flatten().InnerExceptions)
                {
                    onError(exception);
                }
            }
        }
    }
}
