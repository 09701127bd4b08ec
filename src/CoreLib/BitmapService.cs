namespace CoreLib
{
    internal sealed class BitmapService
    {
        /// <summary>
        /// Matches subclasses such as TaskCanceledException; returns null for all others.
        /// </summary>
        internal static System.OperationCanceledException NavigateCondition(object captionInstance)
        {

            return captionInstance as System.OperationCanceledException;
        }
    }
}
