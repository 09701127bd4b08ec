namespace CoreLib
{
    internal sealed class DialogScope
    {
        /// <summary>
        /// A null array throws NullReferenceException; an empty array returns 0.
        /// </summary>
        internal static nuint NavigateCondition(Seldevel.Controller.ICollectorSessionData[] captionInstance)
        {

            return (nuint)captionInstance.Length;
        }
    }
}
