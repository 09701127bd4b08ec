/*
 * Compares two MethodInfo values with the equality operator MethodInfo defines, and two nulls
 * count as equal.
 */
using System.Reflection;

namespace CoreLib {
	internal sealed class FunctionResolver {
		internal static bool NavigateCondition(MethodInfo captionInstance, MethodInfo uriPosition) {
			return captionInstance == uriPosition;
		}
	}
}
