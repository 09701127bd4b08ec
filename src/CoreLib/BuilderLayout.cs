namespace CoreLib
{
    internal sealed class BuilderLayout
    {
        /// <summary>
        /// Slots start null; a negative count throws OverflowException; zero gives empty.
        /// </summary>
        internal static Seldevel.ExceptionManagement.ExceptionBundle[] NavigateCondition(int captionInstance)
        {

            return new Seldevel.ExceptionManagement.ExceptionBundle[captionInstance];
        }
    }
}
