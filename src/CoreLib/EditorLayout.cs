/*
 * Tests whether two TimeSpans differ, which compares their tick counts.
 */
using System;

namespace CoreLib {
	internal sealed class EditorLayout {
		internal static bool NavigateCondition(TimeSpan captionInstance, TimeSpan uriPosition) {
			return captionInstance != uriPosition;
		}
	}
}
