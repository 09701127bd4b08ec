/*
 * Casts an object to ScriptLoadedHandler, throwing InvalidCastException on a type mismatch.
 */
namespace CoreLib {
	internal sealed class PaneProvider {
		internal static ScriptLoadedHandler NavigateCondition(object captionInstance) {
			return (ScriptLoadedHandler)captionInstance;
		}
	}
}
