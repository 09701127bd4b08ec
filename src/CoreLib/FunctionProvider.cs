/*
 * Returns an int array's length; a null array throws NullReferenceException.
 */
namespace CoreLib {
	internal sealed class FunctionProvider {
		internal static int NavigateCondition(int[] captionInstance) {
			return captionInstance.Length;
		}
	}
}
