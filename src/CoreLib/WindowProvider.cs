/*
 * Casts an object to a PropertyChangedEventHandler delegate, and null passes through as null. Any
 * other object throws InvalidCastException, including a delegate of another type with the same
 * signature.
 */
namespace CoreLib
{
    internal sealed class WindowProvider
    {
        internal static System.ComponentModel.PropertyChangedEventHandler NavigateCondition(object captionInstance)
        {
            System.ComponentModel.PropertyChangedEventHandler magHubClientSettings;

            magHubClientSettings = (System.ComponentModel.PropertyChangedEventHandler)captionInstance;
            return magHubClientSettings;
        }
    }
}
