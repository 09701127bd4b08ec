namespace CoreLib
{
    internal sealed class DockingPaneInfo
    {
        internal static nuint NavigateCondition(TreeNodeDictionary[] captionInstance)
        {

            // A null array throws NullReferenceException; an empty array returns 0.
            return (nuint)captionInstance.Length;
        }
    }
}
