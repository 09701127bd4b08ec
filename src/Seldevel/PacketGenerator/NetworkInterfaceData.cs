using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace Seldevel.PacketGenerator
{
	/// <summary>
	/// One network interface; a remark given for its id is shown as its
	/// name.
	/// </summary>
	public class NetworkInterfaceData : CoreLib.StreamInfo
	{
		private readonly Dictionary<string, string> remarks;

		public NetworkInterfaceData(NetworkInterface networkInterface, UnicastIPAddressInformation[] addresses, Dictionary<string, string> remarks)
		{
			NetworkInterface = networkInterface;
			this.remarks = remarks;
		}

		public NetworkInterface NetworkInterface { get; private set; }

		public string ID
		{
			get { return NetworkInterface.Id; }
		}

		public string DisplayName
		{
			get
			{
				string remark;
				if (remarks != null && remarks.TryGetValue(NetworkInterface.Id, out remark))
				{
					return remark;
				}
				return NetworkInterface.Name;
			}
		}
	}
}
