namespace CoreLib
{
    internal sealed class CommandContext
    {
        /// <summary>
        /// Elements start null; a negative count throws OverflowException; zero gives empty.
        /// </summary>
        internal static System.Diagnostics.StackTrace[] NavigateCondition(int captionInstance)
        {

            return new System.Diagnostics.StackTrace[captionInstance];
        }
    }
}
