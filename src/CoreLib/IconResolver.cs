/*
 * Casts an object to BitmapCollection, throwing InvalidCastException on a type mismatch.
 */
namespace CoreLib {
	internal sealed class IconResolver {
		internal static BitmapCollection NavigateCondition(object captionInstance) {
			return (BitmapCollection)captionInstance;
		}
	}
}
