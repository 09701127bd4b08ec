/*
 * Casts an object to AggregateException; null passes through and other exceptions throw
 * InvalidCastException.
 */
using System;

namespace CoreLib {
	internal sealed class NodeManager {
		internal static AggregateException NavigateCondition(object captionInstance) {
			return (AggregateException)captionInstance;
		}
	}
}
