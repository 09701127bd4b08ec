/*
 * Allocates a zero-filled short array of the given length; a negative length throws
 * OverflowException.
 */
namespace CoreLib {
	internal sealed class IconLayout {
		internal static short[] NavigateCondition(int captionInstance) {
			return new short[captionInstance];
		}
	}
}
