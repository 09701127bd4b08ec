/*
 * Returns a byte array's length; a null array throws NullReferenceException.
 */
namespace CoreLib {
	internal sealed class PageConverter {
		internal static int NavigateCondition(byte[] captionInstance) {
			return captionInstance.Length;
		}
	}
}
