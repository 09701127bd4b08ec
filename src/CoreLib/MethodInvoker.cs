/*
 * Joins the strings in order with no separator and treats null elements as empty, so {"a", null,
 * "b"} gives "ab".
 */
using System;

namespace CoreLib {
	internal sealed class MethodInvoker {
		internal static string NavigateCondition(string[] captionInstance) {
			return String.Concat(captionInstance);
		}
	}
}
