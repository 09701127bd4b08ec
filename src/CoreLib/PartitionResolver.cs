/*
 * Converts an object with as to ShareEntry, giving null when the type differs.
 */
using Seldevel.Share;

namespace CoreLib {
	internal sealed class PartitionResolver {
		internal static ShareEntry NavigateCondition(object captionInstance) {
			return captionInstance as ShareEntry;
		}
	}
}
