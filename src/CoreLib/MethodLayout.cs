/*
 * Resets the caller's TimeSpan through ref to its default, which is a zero duration.
 */
using System;

namespace CoreLib {
	internal sealed class MethodLayout {
		internal static void NavigateCondition(ref TimeSpan captionInstance) {
			captionInstance = default(TimeSpan);
		}
	}
}
