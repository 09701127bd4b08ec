namespace CoreLib
{
    internal sealed class AddinStack
    {
        /// <summary>
        /// Throws unless the object implements IEnumerable of object; null passes.
        /// </summary>
        internal static System.Collections.Generic.IEnumerable<object> NavigateCondition(object captionInstance)
        {

            return (System.Collections.Generic.IEnumerable<object>)captionInstance;
        }
    }
}
