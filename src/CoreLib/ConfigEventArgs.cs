namespace CoreLib
{
    internal sealed class ConfigEventArgs
    {
        /// <summary>
        /// Resets the List enumerator to default, detaching it from its list.
        /// </summary>
        internal static void NavigateCondition(ref System.Collections.Generic.List<Seldevel.Model.ISummaryItem>.Enumerator captionInstance)
        {

            captionInstance = default;
        }
    }
}
