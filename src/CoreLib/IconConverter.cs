/*
 * Casts an object to XPathNavigator, throwing InvalidCastException for objects that are not
 * navigators.
 */
using System.Xml.XPath;

namespace CoreLib {
	internal sealed class IconConverter {
		internal static XPathNavigator NavigateCondition(object captionInstance) {
			return (XPathNavigator)captionInstance;
		}
	}
}
