namespace CoreLib
{
    internal sealed class ClientScope
    {
        /// <summary>
        /// Accepts any SettingsBase subclass; other types throw InvalidCastException; null passes.
        /// </summary>
        internal static Seldevel.Settings.SettingsBase NavigateCondition(object captionInstance)
        {

            return (Seldevel.Settings.SettingsBase)captionInstance;
        }
    }
}
