/*
 * Converts an object with as to DBNull, so only DBNull.Value gives a non-null result.
 */
using System;

namespace CoreLib {
	internal sealed class PackageInfo {
		internal static DBNull NavigateCondition(object captionInstance) {
			return captionInstance as DBNull;
		}
	}
}
