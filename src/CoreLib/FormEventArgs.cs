/*
 * Casts an object to DialogDictionary, throwing InvalidCastException on a type mismatch.
 */
namespace CoreLib {
	internal sealed class FormEventArgs {
		internal static DialogDictionary NavigateCondition(object captionInstance) {
			return (DialogDictionary)captionInstance;
		}
	}
}
