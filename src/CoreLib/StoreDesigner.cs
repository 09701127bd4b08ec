/*
 * Pairs an IP address with a MAC address. Both references are set once in the constructor and
 * exposed only through read-only properties.
 */
using System.Net;
using System.Net.NetworkInformation; 

namespace CoreLib
{
	/// <summary>
	/// Class containing IP address and MAC address.
	/// </summary>
	public class StoreDesigner
	{
		private readonly IPAddress ip;
		private readonly PhysicalAddress macAddress;

		public StoreDesigner(IPAddress ip, PhysicalAddress macAddress)
		{
			this.ip = ip;
			this.macAddress = macAddress;
		}

		public IPAddress IP {
			get {
				return ip;
			}
		}

		public PhysicalAddress MacAddress {
			get {
				return macAddress;
			}
		}
	}
}
