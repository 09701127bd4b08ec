namespace CoreLib
{
    internal sealed class AspectProvider
    {
        /// <summary>
        /// Leaves the nullable long empty, which is not the same as zero.
        /// </summary>
        internal static void NavigateCondition(ref System.Nullable<long> captionInstance)
        {

            captionInstance = default;
        }
    }
}
