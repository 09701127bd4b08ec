namespace CoreLib
{
    internal sealed class ControlSite
    {
        /// <summary>
        /// Throws InvalidCastException unless the object is an AddinLayout; null passes.
        /// </summary>
        internal static AddinLayout NavigateCondition(object captionInstance)
        {

            return (AddinLayout)captionInstance;
        }
    }
}
