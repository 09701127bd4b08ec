/*
 * Reports whether the first DateTime is at or before the second, comparing ticks only.
 */
using System;

namespace CoreLib {
	internal sealed class PageCollection {
		internal static bool NavigateCondition(DateTime captionInstance, DateTime uriPosition) {
			return captionInstance <= uriPosition;
		}
	}
}
