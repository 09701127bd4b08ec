/*
 * Casts an object to an Action taking a TextBoxControlHtmlElement and a string; null passes
 * through and incompatible objects throw InvalidCastException.
 */
using System;
using Seldevel.ScriptedDOMPage;

namespace CoreLib {
	internal sealed class LineScope {
		internal static Action<TextBoxControlHtmlElement, string> NavigateCondition(object captionInstance) {
			return (Action<TextBoxControlHtmlElement, string>)captionInstance;
		}
	}
}
