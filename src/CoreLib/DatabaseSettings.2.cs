using static CoreLib.GroupHelper;

namespace CoreLib
{
    internal sealed class DatabaseSettings
    {
        /// <summary>
        /// A null array throws NullReferenceException; an empty array returns 0.
        /// </summary>
        internal static nuint NavigateCondition(NetworkInterfaceAddresses[] captionInstance)
        {

            return (nuint)captionInstance.Length;
        }
    }
}
