/*
 * Allocates a string array of the given length with every element null.
 */
namespace CoreLib {
	internal sealed class MenuItemInvoker {
		internal static string[] NavigateCondition(int captionInstance) {
			return new string[captionInstance];
		}
	}
}
