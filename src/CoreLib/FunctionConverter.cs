/*
 * Casts an object to Action<long>; null passes through and incompatible objects throw
 * InvalidCastException.
 */
using System;

namespace CoreLib {
	internal sealed class FunctionConverter {
		internal static Action<long> NavigateCondition(object captionInstance) {
			return (Action<long>)captionInstance;
		}
	}
}
