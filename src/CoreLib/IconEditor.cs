/*
 * Converts an object with as to IHtmlSelectElement, giving null instead of throwing on a mismatch.
 */
using AngleSharp.Html.Dom;

namespace CoreLib {
	internal sealed class IconEditor {
		internal static IHtmlSelectElement NavigateCondition(object captionInstance) {
			return captionInstance as IHtmlSelectElement;
		}
	}
}
