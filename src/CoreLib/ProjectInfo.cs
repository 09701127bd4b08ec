namespace CoreLib
{
    internal sealed class ProjectInfo
    {
        internal static string captionInstance = string.Empty;

        /// <summary>
        /// Configuration ID that selects the default server configuration.
        /// </summary>
        internal static string ServiceAttributes;
    }
}
