namespace CoreLib
{
    internal sealed class DockingPaneList
    {
        internal static string NavigateCondition(string captionInstance, string uriPosition, string variableHeader, string childUserData)
        {

            // Null parts act as empty; for example, "a", null, "b", "c" gives "abc".
            return captionInstance + uriPosition + variableHeader + childUserData;
        }
    }
}
