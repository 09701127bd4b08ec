namespace CoreLib
{
    internal sealed class CommandType
    {
        /// <summary>
        /// Returns null for any element that is not a text area.
        /// </summary>
        internal static AngleSharp.Html.Dom.IHtmlTextAreaElement NavigateCondition(object captionInstance)
        {

            return captionInstance as AngleSharp.Html.Dom.IHtmlTextAreaElement;
        }
    }
}
