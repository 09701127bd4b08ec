/*
 * Casts an object to ExceptionHandler, throwing InvalidCastException when it has another type.
 */
namespace CoreLib {
	internal sealed class DriveOptions {
		internal static ExceptionHandler NavigateCondition(object captionInstance) {
			return (ExceptionHandler)captionInstance;
		}
	}
}
