/*
 * Casts an object to OptionsContext, throwing InvalidCastException on a type mismatch.
 */
namespace CoreLib {
	internal sealed class PageLayout {
		internal static OptionsContext NavigateCondition(object captionInstance) {
			return (OptionsContext)captionInstance;
		}
	}
}
