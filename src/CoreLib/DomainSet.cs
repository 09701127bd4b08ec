namespace CoreLib
{
    internal sealed class DomainSet
    {
        internal static int[] NavigateCondition(int captionInstance)
        {

            // Elements start at zero; a negative size throws OverflowException.
            return new int[captionInstance];
        }
    }
}
