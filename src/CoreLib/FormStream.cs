/*
 * Casts an object to ClientAlertActionHandler, throwing InvalidCastException on a type mismatch.
 */
namespace CoreLib {
	internal sealed class FormStream {
		internal static ClientAlertActionHandler NavigateCondition(object captionInstance) {
			return (ClientAlertActionHandler)captionInstance;
		}
	}
}
