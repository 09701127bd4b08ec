namespace CoreLib
{
    internal sealed class DatabaseQueue
    {
        /// <summary>
        /// A null array throws NullReferenceException; an empty array returns 0.
        /// </summary>
        internal static nuint NavigateCondition(double[] captionInstance)
        {

            return (nuint)captionInstance.Length;
        }
    }
}
