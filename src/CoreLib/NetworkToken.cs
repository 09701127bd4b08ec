/*
 * Casts an object to SummaryChangedHandler, throwing InvalidCastException on a type mismatch.
 */
namespace CoreLib {
	internal sealed class NetworkToken {
		internal static SummaryChangedHandler NavigateCondition(object captionInstance) {
			return (SummaryChangedHandler)captionInstance;
		}
	}
}
