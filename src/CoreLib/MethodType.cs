/*
 * Returns a StackTrace array's length as nuint; a null array throws NullReferenceException.
 */
using System.Diagnostics;

namespace CoreLib {
	internal sealed class MethodType {
		internal static nuint NavigateCondition(StackTrace[] captionInstance) {
			return (nuint)captionInstance.Length;
		}
	}
}
