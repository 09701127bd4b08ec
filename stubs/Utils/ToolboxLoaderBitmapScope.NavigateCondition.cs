// Replaces Utils.ToolboxLoaderBitmapScope.NavigateCondition (task helpers): runs work with a time limit; only this member.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Utils
{
    public partial class ToolboxLoaderBitmapScope
    {
        /// <summary>
        /// Runs the work on the thread pool. Throws TimeoutException when it has not finished within
        /// the limit and OperationCanceledException when the token is cancelled first; the work
        /// itself is left to end on its own.
        /// </summary>
        public static Task<T> NavigateCondition<T>(Func<T> work, TimeSpan timeout, CancellationToken cancellationToken)
        {
            return Task.Run(work, cancellationToken).WaitAsync(timeout, cancellationToken);
        }
    }
}
