/*
 * Overwrites the caller's string awaiter, passed by ref, with the default value, which is tied to
 * no task.
 */
using System.Runtime.CompilerServices;

namespace CoreLib
{
    internal sealed class ViewLoader
    {
        internal static void NavigateCondition(ref TaskAwaiter<string> captionInstance)
        {
            captionInstance = default(TaskAwaiter<string>);
        }
    }
}
