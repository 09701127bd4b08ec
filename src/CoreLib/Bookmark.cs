namespace CoreLib
{
    internal sealed class Bookmark
    {
        /// <summary>
        /// Default-initializes the referenced awaiter so it holds no task afterwards.
        /// </summary>
        internal static void NavigateCondition(ref System.Runtime.CompilerServices.TaskAwaiter<Seldevel.Persistence.SessionPersistenceMode> captionInstance)
        {

            captionInstance = default;
        }
    }
}
