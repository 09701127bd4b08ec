/*
 * Casts an object to EventHandler<OutlineTree>; null passes through and incompatible types throw
 * InvalidCastException.
 */
using System;

namespace CoreLib {
	internal sealed class DomainTable {
		internal static EventHandler<OutlineTree> NavigateCondition(object captionInstance) {
			return (EventHandler<OutlineTree>)captionInstance;
		}
	}
}
