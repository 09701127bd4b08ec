// Replaces MagHubShared (the cloud hub's shared library, not served by any registry): the hub
// configuration link. Plain stand-in: the link is parsed for its parts only, nothing connects.
using System;

namespace MagHubShared
{
    /// <summary>
    /// Roles a hub configuration link can grant.
    /// </summary>
    public enum MagHubConfigMode
    {
        Magneto,
        Sentinel,
        PortableSentinel
    }

    /// <summary>
    /// A hub configuration link of the form
    /// <c>maghub://server[:port]/{magneto|sentinel|portablesentinel}/uniqueID/securityKey</c>.
    /// Two links are equal when their text is equal.
    /// </summary>
    public sealed class MagHubConfigUrl : IEquatable<MagHubConfigUrl>
    {
        public const string Scheme = "maghub";

        readonly string _text;

        MagHubConfigUrl(string text, string server, MagHubConfigMode mode, string uniqueID, string securityKey)
        {
            _text = text;
            MagHubServer = server;
            Mode = mode;
            UniqueID = uniqueID;
            SecurityKey = securityKey;
        }

        public string MagHubServer { get; }
        public MagHubConfigMode Mode { get; }
        public string UniqueID { get; }
        public string SecurityKey { get; }

        public static bool TryParse(string text, out MagHubConfigUrl url)
        {
            url = null;
            if (string.IsNullOrWhiteSpace(text))
                return false;
            text = text.Trim();
            if (!Uri.TryCreate(text, UriKind.Absolute, out var uri) || !string.Equals(uri.Scheme, Scheme, StringComparison.OrdinalIgnoreCase))
                return false;
            if (string.IsNullOrEmpty(uri.Host))
                return false;
            var parts = uri.AbsolutePath.Trim('/').Split('/');
            if (parts.Length != 3)
                return false;
            MagHubConfigMode mode;
            switch (parts[0].ToLowerInvariant())
            {
                case "magneto": mode = MagHubConfigMode.Magneto; break;
                case "sentinel": mode = MagHubConfigMode.Sentinel; break;
                case "portablesentinel": mode = MagHubConfigMode.PortableSentinel; break;
                default: return false;
            }
            var uniqueID = Uri.UnescapeDataString(parts[1]);
            var securityKey = Uri.UnescapeDataString(parts[2]);
            if (uniqueID.Length == 0 || securityKey.Length == 0)
                return false;
            url = new MagHubConfigUrl(text, uri.Authority, mode, uniqueID, securityKey);
            return true;
        }

        public override string ToString() => _text;

        public bool Equals(MagHubConfigUrl other) => other != null && string.Equals(_text, other._text, StringComparison.Ordinal);

        public override bool Equals(object obj) => Equals(obj as MagHubConfigUrl);

        public override int GetHashCode() => _text.GetHashCode();

        public static bool operator ==(MagHubConfigUrl a, MagHubConfigUrl b) => ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));

        public static bool operator !=(MagHubConfigUrl a, MagHubConfigUrl b) => !(a == b);
    }

    /// <summary>
    /// Builds the hub's HTTP API address for one client.
    /// </summary>
    public static class ApiUriBuilder
    {
        public static Uri CreateMagnetoApiUri(string server, string uniqueID, string securityKey, string machineID, string action)
            => Create(server, "magneto", uniqueID, securityKey, machineID, action);

        public static Uri CreateSentinelApiUri(string server, string uniqueID, string securityKey, string machineID, string action)
            => Create(server, "sentinel", uniqueID, securityKey, machineID, action);

        static Uri Create(string server, string role, string uniqueID, string securityKey, string machineID, string action)
        {
            var builder = new UriBuilder("https://" + server)
            {
                Path = "api/" + role + "/" + Uri.EscapeDataString(action),
                Query = "uniqueID=" + Uri.EscapeDataString(uniqueID ?? "")
                    + "&securityKey=" + Uri.EscapeDataString(securityKey ?? "")
                    + "&machineID=" + Uri.EscapeDataString(machineID ?? "")
            };
            return builder.Uri;
        }
    }

    /// <summary>
    /// Why the hub refused a client's stream connection.
    /// </summary>
    public enum StreamConnectionResult
    {
        AgentConfigRequired = 50,
        ThirdPartyConflict = 70
    }

    public class MagicAgentEnablementResponse
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        public string SentinelConfigUrl { get; set; }
    }

    public class LicenseKeyEntitlementResponse
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        public string MagnetoConfigUrl { get; set; }
    }

    public class MagHubAuthenticationTestResult
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
    }
}
