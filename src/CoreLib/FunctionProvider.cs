namespace CoreLib {
	internal sealed class FunctionProvider {
		/// <summary>
		/// Throws NullReferenceException on a null array; an empty array gives zero.
		/// </summary>
		internal static nuint NavigateCondition(int[] captionInstance) {
			return (nuint)captionInstance.Length;
		}
	}
}
