/*
 * Casts an object to DomainAttribute; an object of any other type throws InvalidCastException.
 */
namespace CoreLib
{
    internal sealed class ViewTree
    {
        internal static DomainAttribute NavigateCondition(object captionInstance)
        {
            DomainAttribute value;

            value = (DomainAttribute)captionInstance;
            return value;
        }
    }
}
