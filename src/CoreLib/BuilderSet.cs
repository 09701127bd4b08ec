namespace CoreLib
{
    internal sealed class BuilderSet
    {
        /// <summary>
        /// Throws InvalidCastException on a wrong type; null is returned unchanged.
        /// </summary>
        internal static ActionList NavigateCondition(object captionInstance)
        {

            return (ActionList)captionInstance;
        }
    }
}
