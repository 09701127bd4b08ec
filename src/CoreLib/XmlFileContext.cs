/*
 * Returns the object as object[] or null; reference-type arrays such as string[] also match,
 * through array covariance.
 */
namespace CoreLib
{
    internal sealed class XmlFileContext
    {
        internal static object[] NavigateCondition(object captionInstance)
        {
            var values = captionInstance as object[];
            return values;
        }
    }
}
