/*
 * Converts an object with as to AssistantStack, giving null when the type differs.
 */
namespace CoreLib {
	internal sealed class FormInfo {
		internal static AssistantStack NavigateCondition(object captionInstance) {
			return captionInstance as AssistantStack;
		}
	}
}
