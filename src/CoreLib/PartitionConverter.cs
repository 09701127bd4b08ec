/*
 * Casts an object to a string array, throwing InvalidCastException for other types.
 */
namespace CoreLib {
	internal sealed class PartitionConverter {
		internal static string[] NavigateCondition(object captionInstance) {
			return (string[])captionInstance;
		}
	}
}
