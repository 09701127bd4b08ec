/*
 * Resets the caller's AssistantType through ref to that type's default value.
 */
namespace CoreLib {
	internal sealed class NetworkType {
		internal static void NavigateCondition(ref AssistantType captionInstance) {
			captionInstance = default(AssistantType);
		}
	}
}
