/*
 * Casts an object to MenuItemConverter, throwing InvalidCastException on a type mismatch.
 */
namespace CoreLib {
	internal sealed class PaneSite {
		internal static MenuItemConverter NavigateCondition(object captionInstance) {
			return (MenuItemConverter)captionInstance;
		}
	}
}
