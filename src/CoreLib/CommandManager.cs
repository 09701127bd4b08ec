namespace CoreLib
{
    internal sealed class CommandManager
    {
        /// <summary>
        /// Throws InvalidCastException for non-string objects; does not call ToString.
        /// </summary>
        internal static string NavigateCondition(object captionInstance)
        {

            return (string)captionInstance;
        }
    }
}
