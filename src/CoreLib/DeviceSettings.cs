namespace CoreLib
{
    internal sealed class DeviceSettings
    {
        /// <summary>
        /// Overwrites the caller's variable with the type's default value.
        /// </summary>
        internal static void NavigateCondition(ref DatabaseService captionInstance)
        {

            captionInstance = default;
        }
    }
}
