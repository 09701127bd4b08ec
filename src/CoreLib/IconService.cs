using Newtonsoft.Json;
using Seldevel.Licensing;

namespace CoreLib
{
    /// <summary>
    /// The stored licence state: key code, user, stored server bundle and modes. Kept in the data
    /// folder by the settings store (ISettingsStore).
    /// </summary>
    public class IconService
    {
        /// <summary>
        /// Stored key code.
        /// </summary>
        public string uriPosition { get; set; }

        /// <summary>
        /// Stored user name.
        /// </summary>
        public string variableHeader { get; set; }

        /// <summary>
        /// Stored email.
        /// </summary>
        public string childUserData { get; set; }

        /// <summary>
        /// Stored serialized server bundle.
        /// </summary>
        public string akw { get; set; }

        /// <summary>
        /// Effective mode of the last applied licence.
        /// </summary>
        public LicenseStatusMode akx { get; set; }

        /// <summary>
        /// The mode chosen to run in; used when a licence is applied without a mode.
        /// </summary>
        public LicenseStatusMode DeactivatedMode { get; set; }

        /// <summary>
        /// A server bundle is stored.
        /// </summary>
        [JsonIgnore]
        public bool AllocateSolution => !string.IsNullOrEmpty(akw);

        /// <summary>
        /// A key code is stored.
        /// </summary>
        [JsonIgnore]
        public bool CleanComponent => !string.IsNullOrEmpty(uriPosition);
    }
}
