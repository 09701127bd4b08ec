/*
 * Converts an object with as to ControlElementPosition, giving null for null or mismatched input.
 */
using Seldevel.ScriptedDOMPage;

namespace CoreLib {
	internal sealed class EditorStream {
		internal static ControlElementPosition NavigateCondition(object captionInstance) {
			return captionInstance as ControlElementPosition;
		}
	}
}
