/*
 * Tests whether two Type objects differ, using the inequality operator that Type defines.
 */
using System;

namespace CoreLib {
	internal sealed class MemoryEditor {
		internal static bool NavigateCondition(Type captionInstance, Type uriPosition) {
			return captionInstance != uriPosition;
		}
	}
}
