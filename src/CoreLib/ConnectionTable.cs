using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Seldevel.Licensing;

namespace CoreLib
{
    /// <summary>
    /// A signed licence bundle as the licence server issues it and the licence state stores it.
    /// Serialized form: a JSON object { "Bundle": base64 of the bundle's JSON, "Signature": base64
    /// RSA/SHA-256 signature of those bytes }. The signature is checked with the PEM public key
    /// given to InsertToolbar; a key that cannot be read verifies nothing.
    /// </summary>
    public class ConnectionTable
    {
        JObject values = new JObject();

        public string OriginalSerializedBundle { get; private set; }
        public bool FreshFromServer { get; private set; }
        public bool ValidSignature { get; private set; }

        public string LicenseKey => Text("LicenseKey");
        public string Email => Text("Email");
        public string Message => Text("Message");
        public string MachineSpecificID => Text("MachineSpecificID");
        public string BuildVersion => Text("BuildVersion");
        public string SessionID { get; private set; }
        public double? SessionTimeoutMinutes => values.Value<double?>("SessionTimeoutMinutes");
        public LicenseStatusMode Edition
        {
            get
            {
                LicenseStatusMode mode;
                return Enum.TryParse(Text("Edition"), true, out mode) ? mode : LicenseStatusMode.None;
            }
        }
        public Version Version
        {
            get
            {
                Version version;
                return Version.TryParse(Text("Version"), out version) ? version : new Version(0, 0);
            }
        }
        public bool KeyOK => values.Value<bool?>("KeyOK") ?? false;
        public bool Overuse => values.Value<bool?>("Overuse") ?? false;
        public string OveruseMessage => Text("OveruseMessage");
        public string OveruseOverride => Text("OveruseOverride");
        public bool CanOveruseOverride => values.Value<bool?>("CanOveruseOverride") ?? false;
        public bool PrivacyMode => values.Value<bool?>("PrivacyMode") ?? false;
        public int LicenseCount => values.Value<int?>("LicenseCount") ?? 0;
        public DateTime RequestIssuedTime => Date("RequestIssuedTime") ?? DateTime.MinValue;
        public DateTime Expiration => Date("Expiration") ?? DateTime.MinValue;
        public DateTime? StopDate => Date("StopDate");
        public DateTime MaintenanceExpiration => Date("MaintenanceExpiration") ?? DateTime.MinValue;
        public string MaintenanceMessage => Text("MaintenanceMessage");
        public Uri MaintenanceUrl
        {
            get
            {
                Uri uri;
                return Uri.TryCreate(Text("MaintenanceUrl"), UriKind.Absolute, out uri) ? uri : null;
            }
        }
        public bool IsSubscription => values.Value<bool?>("IsSubscription") ?? false;
        public DateTime SubRenew => Date("SubRenew") ?? DateTime.MinValue;
        public SubscriptionStatus SubscriptionStatus
        {
            get
            {
                SubscriptionStatus status;
                return Enum.TryParse(Text("SubscriptionStatus"), true, out status) ? status : SubscriptionStatus.None;
            }
        }
        public List<string> Flags => List("Flags");
        public List<string> Groups => List("Groups");

        /// <summary>
        /// The maintenance flag of the bundle.
        /// </summary>
        public bool CloseDialog => values.Value<bool?>("Maintenance") ?? false;

        /// <summary>
        /// The bundle itself has expired.
        /// </summary>
        public bool CleanComponent => Expiration < DateTime.UtcNow;

        /// <summary>
        /// The stop date has passed.
        /// </summary>
        public bool CloneFile => StopDate.HasValue && StopDate.Value < DateTime.UtcNow;

        /// <summary>
        /// The subscription renewal date has passed.
        /// </summary>
        public bool PrintAddin => SubRenew < DateTime.UtcNow;

        /// <summary>
        /// A subscription bundle whose renewal date has passed.
        /// </summary>
        public bool RegisterTextFile => IsSubscription && PrintAddin;

        /// <summary>
        /// True when the given build date is after the end of maintenance.
        /// </summary>
        public bool EnableDirectory(DateTime buildDate)
        {
            return buildDate > MaintenanceExpiration;
        }

        /// <summary>
        /// A named server value, empty when the bundle has none.
        /// </summary>
        public string RegisterPackage(string name)
        {
            return Text(name) ?? string.Empty;
        }

        /// <summary>
        /// Ends the session this bundle holds.
        /// </summary>
        public void UpdateOutline()
        {
            SessionID = null;
        }

        /// <summary>
        /// The bundle's values as text, for debug output.
        /// </summary>
        public string NavigateCondition()
        {
            return values.ToString(Formatting.None);
        }

        /// <summary>
        /// Parses a serialized bundle. Null for an empty or unreadable text; a bundle whose
        /// signature does not verify with <paramref name="publicKey"/> is returned with
        /// ValidSignature false.
        /// </summary>
        public static ConnectionTable InsertToolbar(string serialized, string publicKey, bool freshFromServer)
        {
            if (string.IsNullOrWhiteSpace(serialized))
                return null;

            byte[] payload;
            byte[] signature;
            try
            {
                var outer = JObject.Parse(serialized);
                payload = Convert.FromBase64String(outer.Value<string>("Bundle") ?? string.Empty);
                signature = Convert.FromBase64String(outer.Value<string>("Signature") ?? string.Empty);
            }
            catch (Exception ex) when (ex is JsonException || ex is FormatException || ex is InvalidCastException)
            {
                return null;
            }

            var bundle = new ConnectionTable();
            bundle.OriginalSerializedBundle = serialized;
            bundle.FreshFromServer = freshFromServer;
            try
            {
                bundle.values = JObject.Parse(Encoding.UTF8.GetString(payload));
            }
            catch (JsonException)
            {
                return null;
            }
            bundle.SessionID = bundle.Text("SessionID");
            bundle.ValidSignature = Verify(payload, signature, publicKey);
            return bundle;
        }

        /// <summary>
        /// RSA/SHA-256 check of a signature with a PEM public key; false for a key that cannot be
        /// read.
        /// </summary>
        internal static bool Verify(byte[] payload, byte[] signature, string publicKey)
        {
            if (signature.Length == 0 || string.IsNullOrWhiteSpace(publicKey))
                return false;
            try
            {
                using (var rsa = RSA.Create())
                {
                    rsa.ImportFromPem(publicKey);
                    return rsa.VerifyData(payload, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
            }
            catch (Exception ex) when (ex is ArgumentException || ex is CryptographicException)
            {
                return false;
            }
        }

        string Text(string name)
        {
            var token = values[name];
            return token == null || token.Type == JTokenType.Null ? null : token.ToString();
        }

        DateTime? Date(string name)
        {
            var token = values[name];
            if (token == null || token.Type == JTokenType.Null)
                return null;
            if (token.Type == JTokenType.Date)
                return token.Value<DateTime>().ToUniversalTime();
            DateTime date;
            return DateTime.TryParse(token.ToString(), System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out date) ? date : (DateTime?)null;
        }

        List<string> List(string name)
        {
            var array = values[name] as JArray;
            return array == null ? new List<string>() : array.Select(t => t.ToString()).ToList();
        }
    }
}
