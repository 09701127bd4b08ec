/*
 * Casts an object to an Action taking a ControlHtmlElement and a ControlElementSize; null passes
 * through and incompatible objects throw InvalidCastException.
 */
using System;
using Seldevel.ScriptedDOMPage;

namespace CoreLib {
	internal sealed class GroupSettings {
		internal static Action<ControlHtmlElement, ControlElementSize> NavigateCondition(object captionInstance) {
			return (Action<ControlHtmlElement, ControlElementSize>)captionInstance;
		}
	}
}
