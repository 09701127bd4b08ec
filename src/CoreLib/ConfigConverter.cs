namespace CoreLib
{
    internal sealed class ConfigConverter
    {
        /// <summary>
        /// Throws InvalidCastException unless the object is an OutlineEditor; null passes.
        /// </summary>
        internal static OutlineEditor NavigateCondition(object captionInstance)
        {

            return (OutlineEditor)captionInstance;
        }
    }
}
