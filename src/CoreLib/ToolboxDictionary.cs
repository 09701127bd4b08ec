namespace CoreLib
{
    internal sealed class ToolboxDictionary
    {
        internal static double NavigateCondition(decimal captionInstance)
        {
            return decimal.ToDouble(captionInstance);
        }
    }
}
