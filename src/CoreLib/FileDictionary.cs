/*
 * Returns the object as a string, or null when it is not one.
 */
namespace CoreLib {
	internal sealed class FileDictionary {
		internal static string NavigateCondition(object captionInstance) {
			return captionInstance as string;
		}
	}
}
