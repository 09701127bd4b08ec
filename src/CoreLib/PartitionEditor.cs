/*
 * Subtracts a TimeSpan from a DateTime; a result before DateTime.MinValue throws
 * ArgumentOutOfRangeException.
 */
using System;

namespace CoreLib {
	internal sealed class PartitionEditor {
		internal static DateTime NavigateCondition(DateTime captionInstance, TimeSpan uriPosition) {
			return captionInstance - uriPosition;
		}
	}
}
