/*
 * Casts an object to an Action taking a SelectControlHtmlElement and a string; null passes through
 * and incompatible objects throw InvalidCastException.
 */
using System;
using Seldevel.ScriptedDOMPage;

namespace CoreLib {
	internal sealed class FileSerializer {
		internal static Action<SelectControlHtmlElement, string> NavigateCondition(object captionInstance) {
			return (Action<SelectControlHtmlElement, string>)captionInstance;
		}
	}
}
