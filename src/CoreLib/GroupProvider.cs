/*
 * Returns a PacketInformation array's length as nuint; a null array throws NullReferenceException.
 */
using Seldevel.PacketGenerator;

namespace CoreLib {
	internal sealed class GroupProvider {
		internal static nuint NavigateCondition(PacketInformation[] captionInstance) {
			return (nuint)captionInstance.Length;
		}
	}
}
