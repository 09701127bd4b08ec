/*
 * Casts an object to the non-generic IList, which arrays and List<T> implement; other types throw
 * InvalidCastException.
 */
using System.Collections;

namespace CoreLib {
	internal sealed class OptionsSettings {
		internal static IList NavigateCondition(object captionInstance) {
			return (IList)captionInstance;
		}
	}
}
