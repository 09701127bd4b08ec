/*
 * Casts an object to the IPacketGeneratorSettings interface, throwing InvalidCastException when
 * the object does not implement it.
 */
using Seldevel.PacketGenerator;

namespace CoreLib {
	internal sealed class EmulatorResolver {
		internal static IPacketGeneratorSettings NavigateCondition(object captionInstance) {
			return (IPacketGeneratorSettings)captionInstance;
		}
	}
}
