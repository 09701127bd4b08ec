/*
 * Casts an object to Action<CheckableControlHtmlElement>; null passes through and incompatible
 * objects throw InvalidCastException.
 */
using System;
using Seldevel.ScriptedDOMPage;

namespace CoreLib {
	internal sealed class EmulatorTree {
		internal static Action<CheckableControlHtmlElement> NavigateCondition(object captionInstance) {
			return (Action<CheckableControlHtmlElement>)captionInstance;
		}
	}
}
