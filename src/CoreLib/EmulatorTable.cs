/*
 * Casts an object to a sequence of string-object pairs, so a Dictionary<string, object> qualifies;
 * incompatible types throw InvalidCastException.
 */
using System.Collections.Generic;

namespace CoreLib {
	internal sealed class EmulatorTable {
		internal static IEnumerable<KeyValuePair<string, object>> NavigateCondition(object captionInstance) {
			return (IEnumerable<KeyValuePair<string, object>>)captionInstance;
		}
	}
}
