/*
 * Casts an object to DatabaseConverter, throwing InvalidCastException on a type mismatch.
 */
namespace CoreLib {
	internal sealed class Pane {
		internal static DatabaseConverter NavigateCondition(object captionInstance) {
			return (DatabaseConverter)captionInstance;
		}
	}
}
