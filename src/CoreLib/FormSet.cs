/*
 * Casts an object to IHtmlSelectElement, throwing InvalidCastException where IconEditor's
 * as-conversion would return null.
 */
using AngleSharp.Html.Dom;

namespace CoreLib {
	internal sealed class FormSet {
		internal static IHtmlSelectElement NavigateCondition(object captionInstance) {
			return (IHtmlSelectElement)captionInstance;
		}
	}
}
