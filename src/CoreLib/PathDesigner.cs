/*
 * Converts an object with as to ExpandoObject, giving null for other dynamic objects.
 */
using System.Dynamic;

namespace CoreLib {
	internal sealed class PathDesigner {
		internal static ExpandoObject NavigateCondition(object captionInstance) {
			return captionInstance as ExpandoObject;
		}
	}
}
