/*
 * Clears the caller's nullable DateTime through ref, so it no longer holds a value.
 */
using System;

namespace CoreLib {
	internal sealed class EditorScope {
		internal static void NavigateCondition(ref DateTime? captionInstance) {
			captionInstance = null;
		}
	}
}
