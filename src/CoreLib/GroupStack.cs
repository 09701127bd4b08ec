/*
 * Casts an object to a StackTrace array, throwing InvalidCastException for other types.
 */
using System.Diagnostics;

namespace CoreLib {
	internal sealed class GroupStack {
		internal static StackTrace[] NavigateCondition(object captionInstance) {
			return (StackTrace[])captionInstance;
		}
	}
}
