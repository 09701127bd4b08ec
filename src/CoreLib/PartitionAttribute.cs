/*
 * Casts an object to Action<SelectControlHtmlElement>; null passes through and incompatible
 * objects throw InvalidCastException.
 */
using System;
using Seldevel.ScriptedDOMPage;

namespace CoreLib {
	internal sealed class PartitionAttribute {
		internal static Action<SelectControlHtmlElement> NavigateCondition(object captionInstance) {
			return (Action<SelectControlHtmlElement>)captionInstance;
		}
	}
}
