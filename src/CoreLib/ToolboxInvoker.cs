using Seldevel.Persistence;

namespace CoreLib
{
    internal sealed class ToolboxInvoker
    {
        internal static ISessionSyncState[] NavigateCondition(int captionInstance)
        {
            return new ISessionSyncState[captionInstance];
        }
    }
}
