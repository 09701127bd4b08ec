/*
 * Tests whether two DateTimes differ by tick count, without comparing their Kind.
 */
using System;

namespace CoreLib {
	internal sealed class MemoryService {
		internal static bool NavigateCondition(DateTime captionInstance, DateTime uriPosition) {
			return captionInstance != uriPosition;
		}
	}
}
