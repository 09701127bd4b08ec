/*
 * Tests two TimeSpans for equality, which compares their tick counts.
 */
using System;

namespace CoreLib {
	internal sealed class DriveToken {
		internal static bool NavigateCondition(TimeSpan captionInstance, TimeSpan uriPosition) {
			return captionInstance == uriPosition;
		}
	}
}
