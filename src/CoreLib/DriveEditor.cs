/*
 * Returns a DateTime array's length as nuint; a null array throws NullReferenceException.
 */
using System;

namespace CoreLib {
	internal sealed class DriveEditor {
		internal static nuint NavigateCondition(DateTime[] captionInstance) {
			return (nuint)captionInstance.Length;
		}
	}
}
