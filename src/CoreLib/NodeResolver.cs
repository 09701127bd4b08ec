/*
 * Resets the caller's OutlineContext through ref to that type's default value.
 */
namespace CoreLib {
	internal sealed class NodeResolver {
		internal static void NavigateCondition(ref OutlineContext captionInstance) {
			captionInstance = default(OutlineContext);
		}
	}
}
