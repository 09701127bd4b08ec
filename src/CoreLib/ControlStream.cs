namespace CoreLib
{
    internal sealed class ControlStream
    {
        /// <summary>
        /// A null array throws NullReferenceException; an empty array returns 0.
        /// </summary>
        internal static nuint NavigateCondition(float[] captionInstance)
        {

            return (nuint)captionInstance.Length;
        }
    }
}
