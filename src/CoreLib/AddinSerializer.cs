namespace CoreLib
{
    internal sealed class AddinSerializer
    {
        /// <summary>
        /// Resets to no value, not Guid.Empty; HasValue reads false afterwards.
        /// </summary>
        internal static void NavigateCondition(ref System.Nullable<System.Guid> captionInstance)
        {

            captionInstance = default;
        }
    }
}
