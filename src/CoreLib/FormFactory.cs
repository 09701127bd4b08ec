/*
 * Allocates a zero-filled long array of the given length; a negative length throws
 * OverflowException.
 */
namespace CoreLib {
	internal sealed class FormFactory {
		internal static long[] NavigateCondition(int captionInstance) {
			return new long[captionInstance];
		}
	}
}
