/*
 * Declares a delegate for handlers that receive one PacketInformation value.
 */
using Seldevel.PacketGenerator;

namespace CoreLib
{
    public delegate void GroupContext(PacketInformation packet);
}
