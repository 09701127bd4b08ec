/*
 * Maps a socket address family to a StubInfo value: InterNetworkV6 and InterNetwork each get their
 * own member, and every other family falls back to captionInstance.
 */
using System.Net.Sockets;

namespace CoreLib
{
	public class AddressFamilyMapper
	{

		public AddressFamilyMapper()
		{

		}

		public static StubInfo FromAddressFamily(AddressFamily family)
		{
			if (family == AddressFamily.InterNetworkV6)
			{
				return StubInfo.variableHeader;
			}
			if (family == AddressFamily.InterNetwork)
			{
				return StubInfo.uriPosition;
			}
			return StubInfo.captionInstance;
		}
	}
}
