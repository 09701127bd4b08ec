namespace CoreLib
{
    internal sealed class ClientLoader
    {
        /// <summary>
        /// Needs this exact three-argument Action type, otherwise it throws InvalidCastException;
        /// null passes.
        /// </summary>
        internal static System.Action<Seldevel.ScriptedDOMPage.ControlHtmlElement, AngleSharp.Html.Dom.IHtmlElement, string> NavigateCondition(object captionInstance)
        {

            return (System.Action<Seldevel.ScriptedDOMPage.ControlHtmlElement, AngleSharp.Html.Dom.IHtmlElement, string>)captionInstance;
        }
    }
}
