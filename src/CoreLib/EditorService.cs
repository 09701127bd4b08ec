/*
 * Casts an object to LegacyWorkspaceState, throwing InvalidCastException on a type mismatch.
 */
namespace CoreLib {
	internal sealed class EditorService {
		internal static LegacyWorkspaceState NavigateCondition(object captionInstance) {
			return (LegacyWorkspaceState)captionInstance;
		}
	}
}
