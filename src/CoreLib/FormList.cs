/*
 * Converts an object with as to AngleSharp's IHtmlElement, giving null for objects that are not
 * elements.
 */
using AngleSharp.Html.Dom;

namespace CoreLib {
	internal sealed class FormList {
		internal static IHtmlElement NavigateCondition(object captionInstance) {
			return captionInstance as IHtmlElement;
		}
	}
}
