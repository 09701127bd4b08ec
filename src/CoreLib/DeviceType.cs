using System.Threading.Tasks;

namespace CoreLib
{
    internal sealed class DeviceType
    {
        /// <summary>
        /// Slots start null; a negative size throws OverflowException; zero gives empty.
        /// </summary>
        internal static Task[] NavigateCondition(int captionInstance)
        {

            return new Task[captionInstance];
        }
    }
}
