namespace CoreLib
{
    internal sealed class ConditionTable
    {
        /// <summary>
        /// Throws NullReferenceException on a null array; an empty array gives 0.
        /// </summary>
        internal static nuint NavigateCondition(ProjectEventArgs[] captionInstance)
        {

            return (nuint)captionInstance.Length;
        }
    }
}
