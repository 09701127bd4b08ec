/*
 * Casts an object to DatabaseScope, and throws InvalidCastException when the object holds any
 * other type.
 */
namespace CoreLib
{
    internal sealed class WindowEventArgs
    {
        internal static DatabaseScope NavigateCondition(object captionInstance)
        {
            DatabaseScope editor;

            editor = (DatabaseScope)captionInstance;
            return editor;
        }
    }
}
