namespace CoreLib
{
    internal sealed class ConditionConverter
    {
        /// <summary>
        /// Null entries still count; a null array throws NullReferenceException.
        /// </summary>
        internal static nuint NavigateCondition(string[] captionInstance)
        {

            return (nuint)captionInstance.Length;
        }
    }
}
