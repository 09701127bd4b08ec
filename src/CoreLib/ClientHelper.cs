namespace CoreLib
{
    internal sealed class ClientHelper
    {
        /// <summary>
        /// Returns null when the object is not an OptionsContext instance.
        /// </summary>
        internal static OptionsContext NavigateCondition(object captionInstance)
        {

            return captionInstance as OptionsContext;
        }
    }
}
