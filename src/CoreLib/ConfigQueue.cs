namespace CoreLib
{
    internal sealed class ConfigQueue
    {
        /// <summary>
        /// Throws unless the object is exactly Action of Exception; null passes.
        /// </summary>
        internal static System.Action<System.Exception> NavigateCondition(object captionInstance)
        {

            return (System.Action<System.Exception>)captionInstance;
        }
    }
}
