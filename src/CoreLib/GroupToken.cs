/*
 * Keeps the discovered details of one network device, keyed by its IP address: MAC address,
 * vendor, latency, protocols, descriptions and hostname. Each settable detail raises its own
 * change event, but only when the new value differs from the stored one. Array and MAC values also
 * refresh a joined display string before the event fires. InsertToolbar gives a comparable value
 * per column, and BatchBuildServer flattens everything into a fixed-order list of strings.
 */
using System; 
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;  

namespace CoreLib
{
	public class GroupToken
	{
		/// <summary>
		/// Every event below uses the same lock-free loop. It reads the current delegate, builds
		/// the combined or reduced delegate, and stores it with CompareExchange only if the field
		/// is still unchanged. If another thread changed the field in between, the loop retries
		/// with the newer value, so no concurrent subscription is lost.
		/// </summary>
		public event Action NavigateCondition {
			add {
				Action action = macAddressChanged;
				Action action2;
				do {
					action2 = action;
					Action value2 = (Action)Delegate.Combine(action2, value);
					action = global::System.Threading.Interlocked.CompareExchange<Action>(ref macAddressChanged, value2, action2);
				}
				while ((object)action != action2);
			}
			remove {
				Action action = macAddressChanged;
				Action action2;
				do {
					action2 = action;
					Action value2 = (Action)Delegate.Remove(action2, value);
					action = global::System.Threading.Interlocked.CompareExchange<Action>(ref macAddressChanged, value2, action2);
				}
				while ((object)action != action2);
			}
		}
		public event Action AllocateSolution {
			add {
				Action action = vendorChanged;
				Action action2;
				do {
					action2 = action;
					Action value2 = (Action)global::System.Delegate.Combine(action2, value);
					action = global::System.Threading.Interlocked.CompareExchange<Action>(ref vendorChanged, value2, action2);
				}
				while ((object)action != action2);
			}
			remove {
				Action action = vendorChanged;
				Action action2;
				do {
					action2 = action;
					Action value2 = (Action)Delegate.Remove(action2, value);
					action = global::System.Threading.Interlocked.CompareExchange<Action>(ref vendorChanged, value2, action2);
				}
				while ((object)action != action2);
			}
		}
		public event Action ExtractTemplate {
			add {
				Action action = latencyChanged;
				Action action2;
				do {
					action2 = action;
					Action value2 = (Action)Delegate.Combine(action2, value);
					action = global::System.Threading.Interlocked.CompareExchange<Action>(ref latencyChanged, value2, action2);
				}
				while ((object)action != action2);
			}
			remove {
				Action action = latencyChanged;
				Action action2;
				do {
					action2 = action;
					Action value2 = (Action)Delegate.Remove(action2, value);
					action = global::System.Threading.Interlocked.CompareExchange<Action>(ref latencyChanged, value2, action2);
				}
				while ((object)action != action2);
			}
		}
		public event Action PrintAddin {
			add {
				Action action = protocolsChanged;
				Action action2;
				do {
					action2 = action;
					Action value2 = (Action)Delegate.Combine(action2, value);
					action = global::System.Threading.Interlocked.CompareExchange<Action>(ref protocolsChanged, value2, action2);
				}
				while ((object)action != action2);
			}
			remove {
				Action action = protocolsChanged;
				Action action2;
				do {
					action2 = action;
					Action value2 = (Action)Delegate.Remove(action2, value);
					action = global::System.Threading.Interlocked.CompareExchange<Action>(ref protocolsChanged, value2, action2);
				}
				while ((object)action != action2);
			}
		}
		public event Action CleanComponent {
			add {
				Action action = descriptionsChanged;
				Action action2;
				do {
					action2 = action;
					Action value2 = (Action)Delegate.Combine(action2, value);
					action = global::System.Threading.Interlocked.CompareExchange<Action>(ref descriptionsChanged, value2, action2);
				}
				while ((object)action != action2);
			}
			remove {
				Action action = descriptionsChanged;
				Action action2;
				do {
					action2 = action;
					Action value2 = (Action)Delegate.Remove(action2, value);
					action = global::System.Threading.Interlocked.CompareExchange<Action>(ref descriptionsChanged, value2, action2);
				}
				while ((object)action != action2);
			}
		}
		public event Action EnableDirectory {
			add {
				Action action = hostnameChanged;
				Action action2;
				do {
					action2 = action;
					Action value2 = (Action)Delegate.Combine(action2, value);
					action = global::System.Threading.Interlocked.CompareExchange<Action>(ref hostnameChanged, value2, action2);
				}
				while ((object)action != action2);
			}
			remove {
				Action action = hostnameChanged;
				Action action2;
				do {
					action2 = action;
					Action value2 = (Action)Delegate.Remove(action2, value);
					action = global::System.Threading.Interlocked.CompareExchange<Action>(ref hostnameChanged, value2, action2);
				}
				while ((object)action != action2);
			}
		}
		private readonly IPAddress ip;
		private readonly string ipString;
		private Action macAddressChanged;
		/// <summary>
		/// The display strings start empty rather than null, so BatchBuildServer can call Replace
		/// on them before any detail has been set.
		/// </summary>
		private string macAddressString = string.Empty;
		private PhysicalAddress macAddress;
		private Action vendorChanged;
		private string vendor = string.Empty;
		private Action latencyChanged;
		/// <summary>
		/// NaN means no latency has been recorded; BatchBuildServer turns NaN into an empty string.
		/// </summary>
		private float latency = float.NaN;
		private string discoveryProtocolsString = string.Empty;
		private Action protocolsChanged;
		private string[] protocols;
		private Action descriptionsChanged;
		private string descriptionsString = string.Empty;
		private string[] descriptions;
		private Action hostnameChanged;
		private string hostname = string.Empty;

		public GroupToken(IPAddress ip)
		{
			this.ip = ip;
			// The text form is computed once; ip is readonly, so the two always match. A null ip
			// throws NullReferenceException here.
			ipString = ip.ToString();
		}

		public IPAddress IP {
			get {
				return ip;
			}
		}
		public string IPString {
			get {
				return ipString;
			}
		}
		public string MacAddressString {
			get {
				return macAddressString;
			}
			private set {
				macAddressString = value;
			}
		}
		public PhysicalAddress UpdateOutline {
			get {
				return macAddress;
			}
			set {
				// An equal address is ignored, and so is null, so a MAC address once set can't be
				// cleared and no event fires for either case.
				if (macAddress != null && macAddress.Equals(value)) {
					return;
				}
				if (value == null) {
					return;
				}
				macAddress = value;
				// Each address byte is formatted and the results are joined with a separator. Only
				// after that is macAddressChanged raised, so handlers see the updated string.
				MacAddressString = string.Join(StubToken.NavigateCondition(3613), from b in macAddress.GetAddressBytes()
												   select b.ToString(StubToken.NavigateCondition(149318)));
				Action action = macAddressChanged;
				if (action == null) {
					return;
				}
				action();
			}
		}
		public string RegisterPackage {
			get {
				return vendor;
			}
			set {
				if (vendor != value) {
					vendor = value;
					global::System.Action action = vendorChanged;
					if (action != null) {
						action();
						return;
					}
				}
			}
		}
		public float CloneFile {
			get {
				return latency;
			}
			set {
				// NaN never equals itself, so assigning NaN while the stored latency is NaN still
				// counts as a change and raises latencyChanged.
				if (latency != value) {
					latency = value;
					global::System.Action action = latencyChanged;
					if (action != null) {
						action();
						return;
					}
				}
			}
		}
		public string DiscoveryProtocolsString {
			get {
				return discoveryProtocolsString;
			}
			private set {
				discoveryProtocolsString = value;
			}
		}
		public string[] RegisterTextFile {
			get {
				return protocols;
			}
			set {
				// The != test compares array references, so assigning a different array with the
				// same contents still rebuilds DiscoveryProtocolsString and raises the event.
				if (protocols != value) {
					protocols = value;
					DiscoveryProtocolsString = string.Join(StubToken.NavigateCondition(57958), protocols);
					global::System.Action action = protocolsChanged;
					if (action != null) {
						action();
						return;
					}
				}
			}
		}
		public string DescriptionsString {
			get {
				return descriptionsString;
			}
			private set {
				descriptionsString = value;
			}
		}
		public string[] CloseDialog {
			get {
				return descriptions;
			}
			set {
				if (descriptions != value) {
					// A null array is ignored, leaving the previous descriptions and their joined
					// string in place.
					if (value == null) {
						return;
					}
					descriptions = value;
					DescriptionsString = string.Join(StubToken.NavigateCondition(57961), descriptions);
					global::System.Action action = descriptionsChanged;
					if (action != null) {
						action();
					}
				}
			}
		}
		public string IncreaseTextFile {
			get {
				return hostname;
			}
			set {
				// String.Equals compares ordinally and accepts nulls, so an identical hostname
				// raises no event.
				if (!String.Equals(hostname, value)) {
					hostname = value;
					global::System.Action action = hostnameChanged;
					if (action != null) {
						action();
					}
				}
			}
		}
		/// <summary>
		/// Maps a column type to the value that column sorts by. The IP column, and any column type
		/// not listed, falls through to the default branch.
		/// </summary>
		public IComparable InsertToolbar(global::Seldevel.NetworkDiscovery.DeviceInfoColumnType columnType)
		{
			switch (columnType) {
			case global::Seldevel.NetworkDiscovery.DeviceInfoColumnType.Descriptions:
				return DescriptionsString;
			case global::Seldevel.NetworkDiscovery.DeviceInfoColumnType.Hostname:
				return IncreaseTextFile;
			case global::Seldevel.NetworkDiscovery.DeviceInfoColumnType.MacAddr:
				return MacAddressString;
			case global::Seldevel.NetworkDiscovery.DeviceInfoColumnType.MacVender:
				return RegisterPackage;
			case global::Seldevel.NetworkDiscovery.DeviceInfoColumnType.PingLatency:
				// The float is boxed, so latency columns compare numerically rather than as text.
				return (IComparable)CloneFile;
			case global::Seldevel.NetworkDiscovery.DeviceInfoColumnType.Protocols:
				return DiscoveryProtocolsString;
			case global::Seldevel.NetworkDiscovery.DeviceInfoColumnType.IP:
			default:
				return (IComparable)global::Utils.ComponentFactoryBitmapScope.AllocateSolution(IP);
			}
		}
		public override string ToString()
		{
			// The fields are first filled into the format string; the result is then passed
			// through string.Format again with an empty argument array.
			return string.Format(global::System.String.Format(StubToken.NavigateCondition(57968), new object[] {
				IPString,
				DiscoveryProtocolsString,
				MacAddressString,
				RegisterPackage,
				IncreaseTextFile,
				CloneFile,
				DescriptionsString
			}), new object[0]);
		}
		/// <summary>
		/// The values come out in a fixed order: IP, MAC, vendor, protocols, descriptions,
		/// hostname, latency. This order differs from ToString's argument order, so callers relying
		/// on positions must follow this list.
		/// </summary>
		public IEnumerable<string> BatchBuildServer()
		{
			List<string> values = new List<string>();
			// The same token is removed from each text value before it is added.
			values.Add(IPString.Replace(StubToken.NavigateCondition(214), ""));
			values.Add(MacAddressString.Replace(StubToken.NavigateCondition(214), ""));
			values.Add(RegisterPackage.Replace(StubToken.NavigateCondition(214), ""));
			values.Add(DiscoveryProtocolsString.Replace(StubToken.NavigateCondition(214), ""));
			values.Add(DescriptionsString.Replace(StubToken.NavigateCondition(214), ""));
			values.Add(IncreaseTextFile.Replace(StubToken.NavigateCondition(214), ""));
			// The invariant culture keeps the decimal point fixed: 12.5 becomes "12.5" under any
			// current culture, while an unset latency gives "".
			string text = float.IsNaN(CloneFile) ? "" : CloneFile.ToString(CultureInfo.InvariantCulture);
			values.Add(text);
			return values;
		}
	}
}
