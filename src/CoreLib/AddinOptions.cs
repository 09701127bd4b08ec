namespace CoreLib
{
    internal sealed class AddinOptions
    {
        /// <summary>
        /// Direct cast; throws InvalidCastException unless the delegate type matches exactly.
        /// </summary>
        internal static System.Action<Seldevel.ScriptedDOMPage.ControlHtmlElement> NavigateCondition(object captionInstance)
        {

            return (System.Action<Seldevel.ScriptedDOMPage.ControlHtmlElement>)captionInstance;
        }
    }
}
