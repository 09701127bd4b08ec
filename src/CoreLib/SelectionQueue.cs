namespace CoreLib
{
	internal sealed class SelectionQueue
	{
		/// <summary>
		/// Returns null for any element that is not an input element.
		/// </summary>
		internal static AngleSharp.Html.Dom.IHtmlInputElement NavigateCondition(object captionInstance)
		{
			return captionInstance as AngleSharp.Html.Dom.IHtmlInputElement;
		}
	}
}
