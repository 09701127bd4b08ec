/*
 * Extension methods store an integer as an element attribute and read it back with int.Parse,
 * which throws if the attribute is absent.
 */
using AngleSharp.Html.Dom;

namespace CoreLib
{
    public static class FunctionToken
    {
        public static void NavigateCondition(this IHtmlElement element, int value) => element.SetAttribute(StubToken.NavigateCondition(10058), value.ToString());

        public static int UpdateOutline(this IHtmlElement element) => int.Parse(element.GetAttribute(StubToken.NavigateCondition(10058)));
    }
}
