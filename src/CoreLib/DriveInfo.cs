/*
 * Returns a ViewInvoker array's length as nuint; a null array throws NullReferenceException.
 */
namespace CoreLib {
	internal sealed class DriveInfo {
		internal static nuint NavigateCondition(ViewInvoker[] captionInstance) {
			return (nuint)captionInstance.Length;
		}
	}
}
