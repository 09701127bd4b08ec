namespace CoreLib
{
    internal sealed class SelectionOptions
    {
        internal static DirectoryHelper[] NavigateCondition(int captionInstance)
        {
            return new DirectoryHelper[captionInstance];
        }
    }
}
