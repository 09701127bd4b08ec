/*
 * Casts an object to MessageHandler, throwing InvalidCastException on a type mismatch.
 */
namespace CoreLib {
	internal sealed class PackageSet {
		internal static MessageHandler NavigateCondition(object captionInstance) {
			return (MessageHandler)captionInstance;
		}
	}
}
