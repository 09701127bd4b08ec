/*
 * Returns the object as an Enumeration using as, and gives null for null input or an object of an
 * unrelated type.
 */
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class XmlFileDictionary
    {
        internal static Enumeration NavigateCondition(object captionInstance)
        {
            Enumeration enumeration;

            enumeration = captionInstance as Enumeration;
            return enumeration;
        }
    }
}
