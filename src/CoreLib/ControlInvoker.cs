namespace CoreLib
{
    internal sealed class ControlInvoker
    {
        /// <summary>
        /// Throws InvalidCastException unless the object is a DomainScope; null passes.
        /// </summary>
        internal static DomainScope NavigateCondition(object captionInstance)
        {

            return (DomainScope)captionInstance;
        }
    }
}
