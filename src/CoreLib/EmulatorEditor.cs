/*
 * Casts an object to OutlineType, throwing InvalidCastException on a type mismatch.
 */
namespace CoreLib {
	internal sealed class EmulatorEditor {
		internal static OutlineType NavigateCondition(object captionInstance) {
			return (OutlineType)captionInstance;
		}
	}
}
