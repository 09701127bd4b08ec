/*
 * Converts a double to decimal; NaN, infinities and out-of-range magnitudes throw
 * OverflowException.
 */
namespace CoreLib {
	internal sealed class OptionsDesigner {
		internal static decimal NavigateCondition(double captionInstance) {
			return (decimal)captionInstance;
		}
	}
}
