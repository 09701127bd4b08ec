namespace CoreLib
{
    internal sealed class AddinList
    {
        /// <summary>
        /// Returns null instead of throwing when the type does not match.
        /// </summary>
        internal static Seldevel.Settings.DisplaySettings NavigateCondition(object captionInstance)
        {

            return captionInstance as Seldevel.Settings.DisplaySettings;
        }
    }
}
