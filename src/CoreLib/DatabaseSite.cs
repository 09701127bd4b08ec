namespace CoreLib
{
    internal sealed class DatabaseSite
    {
        /// <summary>
        /// Throws unless the delegate is exactly this handler type; null passes.
        /// </summary>
        internal static Seldevel.Settings.DisplaySettingsChangedHandler NavigateCondition(object captionInstance)
        {

            return (Seldevel.Settings.DisplaySettingsChangedHandler)captionInstance;
        }
    }
}
