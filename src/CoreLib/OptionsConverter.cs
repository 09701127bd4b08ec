/*
 * Subtracts the second TimeSpan from the first; a result that overflows throws OverflowException.
 */
using System;

namespace CoreLib {
	internal sealed class OptionsConverter {
		internal static TimeSpan NavigateCondition(TimeSpan captionInstance, TimeSpan uriPosition) {
			return captionInstance - uriPosition;
		}
	}
}
