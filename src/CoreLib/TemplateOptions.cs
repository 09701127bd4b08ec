using Seldevel.Model;

namespace CoreLib
{
    internal sealed class TemplateOptions
    {
        /// <summary>
        /// No progress object: aggregation runs without reporting.
        /// </summary>
        internal static ProgressInfo captionInstance;
    }
}
