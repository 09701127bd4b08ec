/*
 * Returns true when two PropertyInfo values differ under the != operator; two nulls compare equal,
 * so they give false.
 */
namespace CoreLib
{
    internal sealed class VectorToken
    {
        internal static bool NavigateCondition(System.Reflection.PropertyInfo captionInstance, System.Reflection.PropertyInfo uriPosition)
        {
            var variableHeader = captionInstance != uriPosition;
            return variableHeader;

        }
    }
}
