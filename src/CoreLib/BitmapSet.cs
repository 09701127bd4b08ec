namespace CoreLib
{
    internal sealed class BitmapSet
    {
        /// <summary>
        /// Returns null rather than throwing when the object is another type.
        /// </summary>
        internal static Seldevel.Controller.CollectorSettings NavigateCondition(object captionInstance)
        {

            return captionInstance as Seldevel.Controller.CollectorSettings;
        }
    }
}
