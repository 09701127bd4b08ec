namespace CoreLib
{
    internal sealed class ContextManager
    {
        /// <summary>
        /// Clears the nullable ushort; afterwards HasValue is false, not zero.
        /// </summary>
        internal static void NavigateCondition(ref System.Nullable<ushort> captionInstance)
        {

            captionInstance = default;
        }
    }
}
