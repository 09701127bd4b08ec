namespace CoreLib
{
    internal sealed class DeviceLayout
    {
        /// <summary>
        /// All slots start null; a negative size throws OverflowException; zero gives empty.
        /// </summary>
        internal static object[] NavigateCondition(int captionInstance)
        {

            return new object[captionInstance];
        }
    }
}
