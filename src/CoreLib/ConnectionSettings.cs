namespace CoreLib
{
    internal sealed class ConnectionSettings
    {
        /// <summary>
        /// Slots start null; a negative count throws OverflowException; zero gives empty.
        /// </summary>
        internal static ProjectEventArgs[] NavigateCondition(int captionInstance)
        {

            return new ProjectEventArgs[captionInstance];
        }
    }
}
