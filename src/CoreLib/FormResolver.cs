/*
 * Casts an object to AggregationProcessStateHandler, throwing InvalidCastException on a type
 * mismatch.
 */
namespace CoreLib {
	internal sealed class FormResolver {
		internal static AggregationProcessStateHandler NavigateCondition(object captionInstance) {
			return (AggregationProcessStateHandler)captionInstance;
		}
	}
}
