/*
 * Returns a bool array's length as nuint; a null array throws NullReferenceException.
 */
namespace CoreLib {
	internal sealed class FunctionStack {
		internal static nuint NavigateCondition(bool[] captionInstance) {
			return (nuint)captionInstance.Length;
		}
	}
}
