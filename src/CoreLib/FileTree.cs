/*
 * Passes both ContextHelper values to ContextHelper.AllocateSolution and returns its boolean
 * result unchanged.
 */
namespace CoreLib {
	internal sealed class FileTree {
		internal static bool NavigateCondition(ContextHelper captionInstance, ContextHelper uriPosition) {
			return ContextHelper.AllocateSolution(captionInstance, uriPosition);
		}
	}
}
