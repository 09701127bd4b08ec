/*
 * Allocates a zero-filled uint array of the given length; a negative length throws
 * OverflowException.
 */
namespace CoreLib {
	internal sealed class IconType {
		internal static uint[] NavigateCondition(int captionInstance) {
			return new uint[captionInstance];
		}
	}
}
