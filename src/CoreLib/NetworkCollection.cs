/*
 * Converts an object with as to SqliteException, giving null for other exceptions or objects.
 */
using Microsoft.Data.Sqlite;

namespace CoreLib {
	internal sealed class NetworkCollection {
		internal static SqliteException NavigateCondition(object captionInstance) {
			return captionInstance as SqliteException;
		}
	}
}
