/*
 * Casts an object to EditorTable, throwing InvalidCastException on a type mismatch.
 */
namespace CoreLib {
	internal sealed class NodeLoader {
		internal static EditorTable NavigateCondition(object captionInstance) {
			return (EditorTable)captionInstance;
		}
	}
}
