namespace CoreLib
{
    internal sealed class ComponentLayout
    {
        /// <summary>
        /// Throws NullReferenceException on a null array; an empty array gives 0.
        /// </summary>
        internal static nuint NavigateCondition(Seldevel.Controller.ICollector[] captionInstance)
        {

            return (nuint)captionInstance.Length;
        }
    }
}
