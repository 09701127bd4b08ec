/*
 * Casts an object to VectorLoader, throwing InvalidCastException on a type mismatch.
 */
namespace CoreLib {
	internal sealed class MethodResolver {
		internal static VectorLoader NavigateCondition(object captionInstance) {
			return (VectorLoader)captionInstance;
		}
	}
}
