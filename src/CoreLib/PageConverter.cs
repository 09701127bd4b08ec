namespace CoreLib {
	internal sealed class PageConverter {
		internal static nuint NavigateCondition(byte[] captionInstance) {
			// Throws NullReferenceException on a null array; an empty array gives zero.
			return (nuint)captionInstance.Length;
		}
	}
}
