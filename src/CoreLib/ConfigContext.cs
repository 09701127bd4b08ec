namespace CoreLib
{
    internal sealed class ConfigContext
    {
        /// <summary>
        /// A null array throws NullReferenceException; an empty array returns 0.
        /// </summary>
        internal static nuint NavigateCondition(System.Text.EncodingInfo[] captionInstance)
        {

            return (nuint)captionInstance.Length;
        }
    }
}
