/*
 * Extension methods on a session snapshot that report whether a paused or resuming session's
 * original target yields a non-empty host name from ConfigProvider.PrintAddin. The two shorter
 * overloads both delegate to the out-parameter version, and every path returns an empty string.
 */
using Seldevel.Persistence;

namespace CoreLib
{
    public static class ConditionInfo
    {
        public static bool NavigateCondition(this ISessionSnapshot captionInstance)
        {
            bool uriPosition;
            string updateOutline = UpdateOutline(captionInstance, out uriPosition);
            return uriPosition;
        }

        public static string UpdateOutline(this ISessionSnapshot captionInstance)
        {
            bool uriPosition;
            return UpdateOutline(captionInstance, out uriPosition);
        }

        public static string UpdateOutline(this ISessionSnapshot captionInstance, out bool uriPosition)
        {
            // Only the Pause and Resume states are checked; any other state sets the flag to false
            // without calling ConfigProvider.
            if ((captionInstance.State == SessionState.Pause) || (captionInstance.State == SessionState.Resume))
            {
                if(!string.IsNullOrEmpty(ConfigProvider.PrintAddin(captionInstance.OriginalTarget, false).Hostname))
                {
                    uriPosition = true;
                    return string.Empty;
                }

                uriPosition = false;
                return "";
            }

            uriPosition = false;
            return "";
        }
    }
}
