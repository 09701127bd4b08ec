/*
 * Casts an object to List<string>; null passes through and other types throw InvalidCastException.
 */
using System.Collections.Generic;

namespace CoreLib {
	internal sealed class FormService {
		internal static List<string> NavigateCondition(object captionInstance) {
			return (List<string>)captionInstance;
		}
	}
}
