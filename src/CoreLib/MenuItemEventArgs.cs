/*
 * Casts an object to ActivityDictionary, throwing InvalidCastException on a type mismatch.
 */
namespace CoreLib {
	internal sealed class MenuItemEventArgs {
		internal static ActivityDictionary NavigateCondition(object captionInstance) {
			return (ActivityDictionary)captionInstance;
		}
	}
}
