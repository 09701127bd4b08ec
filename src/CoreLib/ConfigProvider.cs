using System;
using System.Collections.Specialized;
using System.Net;
using System.Linq;
using System.Net.Sockets;

namespace CoreLib
{
    public class ConfigProvider
	{
		const string ipv4Prefix = "ipv4:";
		const string ipv6Prefix = "ipv6:";

		public string Hostname { get; private set; }
		public IPAddressPrefix IPDirective { get; private set; }

		public AddressFamily RegisterPackage
			=> IPDirective == IPAddressPrefix.IPv6 ? AddressFamily.InterNetworkV6 :
			   IPDirective == IPAddressPrefix.IPv4 ? AddressFamily.InterNetwork :
			   AddressFamily.Unspecified;

		/// <summary>
		/// Anything not IPv4, including unknown, falls back to the IPv6 prefix here and in
		/// NavigateCondition; only this form adds a trailing space.
		/// </summary>
		public string ExtractTemplate => IPDirective == IPAddressPrefix.IPv4 ? $"{ipv4Prefix} " : $"{ipv6Prefix} ";

		public Uri CloneFile
		{
			get
			{
				NameValueCollection queryStringParameters = new NameValueCollection();
				// An address takes precedence: host and ipVer are written only when IPAddress is
				// None, and IPAddress must be set because Equals is called on it.
				if (!IPAddress.Equals(IPAddress.None))
				{
					queryStringParameters.Add("ipAddress", IPAddress.ToString());
					if (!String.IsNullOrEmpty(Alias))
						queryStringParameters.Add("devAlias", Alias);
				}
				else
				{
					queryStringParameters.Add("host", Hostname);
					if (IPDirective != IPAddressPrefix.unknown)
						queryStringParameters.Add("ipVer", IPDirective == IPAddressPrefix.IPv4 ? "ipv4" : "ipv6");
				}

				return new Uri($"avs://cm/?{EmulatorStream.UpdateOutline(queryStringParameters)}");
			}
		}

        public string NavigateCondition => IPDirective != IPAddressPrefix.IPv4 ? ipv6Prefix : ipv4Prefix;

		public IPAddress IPAddress { get; set; }
		public string Alias { get; private set; }
		/// <summary>
		/// Display name: the first non-blank of Alias and Hostname, otherwise the address text.
		/// </summary>
		public string UpdateOutline
		{
			get
			{
				if (!String.IsNullOrWhiteSpace(Alias))
					return Alias;
				if (!String.IsNullOrWhiteSpace(Hostname))
					return Hostname;
				return IPAddress.ToString();
			}
		}
		public string Unparsed { get; set; }
		public string AllocateSolution
		{
			get
			{
				string str = String.Empty;
				if (IPAddress != null && !IPAddress.Equals(IPAddress.None))
				{
					str = IPAddress.ToString();
					if (!string.IsNullOrEmpty(Alias))
						str = $"{str} {Alias}";
				}
				else
				{
					if (IPDirective != IPAddressPrefix.unknown)
						str = $"{(IPDirective == IPAddressPrefix.IPv4 ? ipv4Prefix : ipv6Prefix)}{Hostname}";
					else
						str = Hostname;
				}

				return str;
			}
		}

		/// <summary>
		/// Opens an URI object as a connection and parses it.
		/// </summary>
		/// <param name="uri">URI object to parse.</param>
		/// <returns>ConfigProvider parsed from URI.</returns>
		public static ConfigProvider PrintAddin(Uri uri)
		{
			ConfigProvider newConMan = new ConfigProvider();

			// Missing keys read as null, so host becomes empty, the address becomes None and Alias
			// stays null; IPAddress.Parse throws FormatException on a malformed ipAddress.
			var queryStringParameters = EmulatorStream.NavigateCondition(uri.Query);
			newConMan.Hostname = queryStringParameters["host"] ?? String.Empty;
            var ipAddressString = queryStringParameters["ipAddress"];
            IPAddress parsedIPAddress = ipAddressString != null ? IPAddress.Parse(ipAddressString) : IPAddress.None;

            newConMan.IPAddress = parsedIPAddress;

			var ipVerString = queryStringParameters["ipVer"];
			if (ipVerString != null)
			{
				ipVerString = ipVerString.ToLowerInvariant();
				if (ipVerString.Equals("ipv4"))
					newConMan.IPDirective = IPAddressPrefix.IPv4;
				else if (ipVerString.Equals("ipv6"))
					newConMan.IPDirective = IPAddressPrefix.IPv6;
			}

			newConMan.Alias = queryStringParameters["devAlias"];

			return newConMan;
		}

		/// <summary>
		/// Parses a hostname/IP-address string into a ConfigProvider object.
		/// </summary>
		/// <param name="str">Hostname/IP-address string to parse.</param>
		/// <returns>Parsed ConfigProvider object, or a passthrough object if the string is not valid.</returns>
		public static ConfigProvider RegisterTextFile(string str)
		{
			try
			{
				return PrintAddin(str, false);
			}
			catch (SelectionList)
			{
				return new ConfigProvider() // Store as unresolved hostname
				{
					Alias = "passthrough",
					Hostname = "passthrough",
					IPAddress = IPAddress.None
				};
			}

		}

		/// <summary>
		/// Attempts to parse a string as a hostname or IP-address. Supports aliasing and an IP version prefix.
		/// * hostname alias
		/// * hostname@ip-address alias
		/// </summary>
		/// <param name="str">String to parse as hostname/IP.</param>
		/// <returns>ConfigProvider instance of parsed string</returns>
		public static ConfigProvider PrintAddin(string str, bool noResolve = false)
		{
			ConfigProvider newConMan = new ConfigProvider();
			newConMan.Unparsed = str;

			// Backslashes are trimmed from both ends first, so \host\ passes, while an inner one,
			// as in a\b, is rejected below.
			if (str.Contains('\\'))
				str = str.Trim(new char[] { '\\' });

			if (String.IsNullOrWhiteSpace(str))
				throw new SelectionList("Invalid IP endpoint", "Input must not be empty or contain whitespace");

			if (str.Contains('\\'))
				throw new SelectionList("Invalid IP endpoint", "Input must not contain path separators");

			string hostname = str;
			// Splitting on an empty separator list splits on whitespace, and rejoining collapses
			// runs, so "  ipv4:  box   lab " becomes "ipv4: box lab".
			hostname = String.Join(" ", hostname.Split(new char[] { }, StringSplitOptions.RemoveEmptyEntries));

			if (hostname.ToLowerInvariant().StartsWith(ipv4Prefix))
			{
				hostname = hostname.Remove(0, ipv4Prefix.Length).Trim();
				newConMan.IPDirective = IPAddressPrefix.IPv4;
			}
			else if (hostname.ToLowerInvariant().StartsWith(ipv6Prefix))
			{
				hostname = hostname.Remove(0, ipv6Prefix.Length).Trim();
				newConMan.IPDirective = IPAddressPrefix.IPv6;
			}

			newConMan.Alias = "";
			// Only the first space splits: everything after it, spaces included, becomes the
			// alias, so "box my lab" gives host box and alias "my lab".
			if (hostname.Count(c => c.Equals(' ')) > 0)
			{
				var split = hostname.Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
				hostname = split[0].Trim();
				newConMan.Alias = split[1].Trim();
			}

			// Only the text after the first '@' is kept, and anything after a second '@' is
			// dropped.
			if (hostname.Contains('@'))
			{
				hostname = hostname.Split(new char[] { '@' })[1].Trim();
			}

			Uri uri;
			if (!Uri.TryCreate(hostname, UriKind.RelativeOrAbsolute, out uri))
				throw new SelectionList("Invalid IP endpoint", $"{hostname} is not a valid IP endpoint or hostname");

			var host = uri.IsAbsoluteUri ? uri.Host : uri.OriginalString;

			if (!String.IsNullOrWhiteSpace(host))
				hostname = host;

			System.Net.IPAddress tryParseIp;
			if (System.Net.IPAddress.TryParse(hostname, out tryParseIp))
			{
				if ((tryParseIp.AddressFamily == AddressFamily.InterNetwork &&
					(tryParseIp.Equals(IPAddress.Any) || tryParseIp.Equals(IPAddress.None)))
					||
					(tryParseIp.AddressFamily == AddressFamily.InterNetworkV6 &&
					(tryParseIp.Equals(IPAddress.IPv6Any) || tryParseIp.Equals(IPAddress.IPv6None))))
				{
					throw new SelectionList("Invalid IP endpoint", "Invalid catch all IP address");
				}

				newConMan.IPAddress = tryParseIp;
				newConMan.Hostname = String.Empty;
				// A version prefix is only meaningful for host names, so combining one with a
				// literal address throws.
				if (newConMan.IPDirective != IPAddressPrefix.unknown)
				{
					throw new SelectionList("Invalid IP endpoint",
						$"Cannot force IP version for an IP endpoint (e.g. '{newConMan.NavigateCondition}127.0.0.1' is redundant)");
				}
			}
			else
			{
				newConMan.Hostname = hostname.Trim(new char[] { '\\' });
				newConMan.IPAddress = IPAddress.None;
			}

			return newConMan;
		}
	}
}
