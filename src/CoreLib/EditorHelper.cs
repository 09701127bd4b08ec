/*
 * Uses Uri's inequality operator, which compares values rather than references; two nulls count as
 * equal.
 */
using System;

namespace CoreLib {
	internal sealed class EditorHelper {
		internal static bool NavigateCondition(Uri captionInstance, Uri uriPosition) {
			return captionInstance != uriPosition;
		}
	}
}
