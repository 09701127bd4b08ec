namespace CoreLib
{
    internal sealed class DockingPaneDictionary
    {
        internal static ActivatorQueue NavigateCondition(object captionInstance)
        {

            // Throws InvalidCastException unless the object is an ActivatorQueue; null passes.
            return (ActivatorQueue)captionInstance;
        }
    }
}
