/*
 * Converts an object with as to DomainAttribute, giving null when the type differs.
 */
namespace CoreLib {
	internal sealed class PartitionTable {
		internal static DomainAttribute NavigateCondition(object captionInstance) {
			return captionInstance as DomainAttribute;
		}
	}
}
