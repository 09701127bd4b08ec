/*
 * Casts an object to Action<DatabaseSet>; null passes through and incompatible objects throw
 * InvalidCastException.
 */
using System;

namespace CoreLib {
	internal sealed class NodeConverter {
		internal static Action<DatabaseSet> NavigateCondition(object captionInstance) {
			return (Action<DatabaseSet>)captionInstance;
		}
	}
}
