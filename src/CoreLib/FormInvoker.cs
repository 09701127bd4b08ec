/*
 * Casts an object to SentinelClientConnectionChangedHandler, throwing InvalidCastException when it
 * has another type.
 */
namespace CoreLib {
	internal sealed class FormInvoker {
		internal static SentinelClientConnectionChangedHandler NavigateCondition(object captionInstance) {
			return (SentinelClientConnectionChangedHandler)captionInstance;
		}
	}
}
