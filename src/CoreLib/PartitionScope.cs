/*
 * Uses Version's less-than operator, which compares major, minor, build and revision in that
 * order.
 */
using System;

namespace CoreLib {
	internal sealed class PartitionScope {
		internal static bool NavigateCondition(Version captionInstance, Version uriPosition) {
			return captionInstance < uriPosition;
		}
	}
}
