/*
 * Returns a DirectoryHelper array's length as nuint; a null array throws NullReferenceException.
 */
namespace CoreLib {
	internal sealed class MemoryToken {
		internal static nuint NavigateCondition(DirectoryHelper[] captionInstance) {
			return (nuint)captionInstance.Length;
		}
	}
}
