using static CoreLib.Network;

namespace CoreLib
{
    internal sealed class DirectoryEditor
    {
        /// <summary>
        /// A null array throws NullReferenceException; an empty array returns 0.
        /// </summary>
        internal static nuint NavigateCondition(ConditionToken[] captionInstance)
        {

            return (nuint)captionInstance.Length;
        }
    }
}
