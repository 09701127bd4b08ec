/*
 * Reports whether the first DateTime is later than the second, comparing ticks and ignoring Kind.
 */
using System;

namespace CoreLib {
	internal sealed class MemoryScope {
		internal static bool NavigateCondition(DateTime captionInstance, DateTime uriPosition) {
			return captionInstance > uriPosition;
		}
	}
}
