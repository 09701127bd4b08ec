/*
 * Casts an object to Action<ActionInvoker>; null passes through and incompatible objects throw
 * InvalidCastException.
 */
using System;

namespace CoreLib {
	internal sealed class OptionsResolver {
		internal static Action<ActionInvoker> NavigateCondition(object captionInstance) {
			return (Action<ActionInvoker>)captionInstance;
		}
	}
}
