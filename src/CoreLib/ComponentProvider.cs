namespace CoreLib
{
    internal sealed class ComponentProvider
    {
        /// <summary>
        /// Counts elements, including nulls; a null array throws NullReferenceException.
        /// </summary>
        internal static nuint NavigateCondition(object[] captionInstance)
        {

            return (nuint)captionInstance.Length;
        }
    }
}
