namespace CoreLib
{
    internal sealed class ReferenceSite
    {
        /// <summary>
        /// No visible targets or summaries.
        /// </summary>
        internal static string[] captionInstance = new string[0];
    }
}
