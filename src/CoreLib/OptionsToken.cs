/*
 * Casts an object to EventHandler<ResourceInfo>; null passes through and incompatible objects
 * throw InvalidCastException.
 */
using System;

namespace CoreLib {
	internal sealed class OptionsToken {
		internal static EventHandler<ResourceInfo> NavigateCondition(object captionInstance) {
			return (EventHandler<ResourceInfo>)captionInstance;
		}
	}
}
