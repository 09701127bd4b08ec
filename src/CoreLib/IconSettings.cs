/*
 * Passes both ContextHelper values to ContextHelper.RegisterPackage and returns its boolean result
 * unchanged.
 */
namespace CoreLib {
	internal sealed class IconSettings {
		internal static bool NavigateCondition(ContextHelper captionInstance, ContextHelper uriPosition) {
			return ContextHelper.RegisterPackage(captionInstance, uriPosition);
		}
	}
}
