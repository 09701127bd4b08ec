/*
 * Divides the first decimal by the second; a zero divisor throws DivideByZeroException.
 */
namespace CoreLib {
	internal sealed class Drive {
		internal static decimal NavigateCondition(decimal captionInstance, decimal uriPosition) {
			return captionInstance / uriPosition;
		}
	}
}
