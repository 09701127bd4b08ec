namespace CoreLib
{
    internal sealed class DatabaseEventArgs
    {
        /// <summary>
        /// Throws InvalidCastException unless the object is a GroupScope; null passes.
        /// </summary>
        internal static GroupScope NavigateCondition(object captionInstance)
        {

            return (GroupScope)captionInstance;
        }
    }
}
