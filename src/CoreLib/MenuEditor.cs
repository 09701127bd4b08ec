/*
 * Allocates a zero-filled byte array of the given length; a negative length throws
 * OverflowException.
 */
namespace CoreLib {
	internal sealed class MenuEditor {
		internal static byte[] NavigateCondition(int captionInstance) {
			return new byte[captionInstance];
		}
	}
}
