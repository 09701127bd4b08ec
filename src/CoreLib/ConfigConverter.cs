namespace CoreLib
{
    internal sealed class ConfigConverter
    {
        /// <summary>
        /// Throws InvalidCastException unless the object is a DriveLayout; null passes.
        /// </summary>
        internal static DriveLayout NavigateCondition(object captionInstance)
        {

            return (DriveLayout)captionInstance;
        }
    }
}
