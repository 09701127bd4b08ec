namespace CoreLib
{
    internal sealed class ConnectionHelper
    {
        /// <summary>
        /// Returns null when the object is not a DatabaseFactory instance.
        /// </summary>
        internal static DatabaseFactory NavigateCondition(object captionInstance)
        {

            return captionInstance as DatabaseFactory;
        }
    }
}
