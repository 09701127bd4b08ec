/*
 * Holds server-wide settings as properties marked with the Setting attribute, some of them
 * carrying default values, on a SettingsBase subclass. The constructor creates the nested settings
 * objects and an empty configuration list, so a fresh instance has none of these left null.
 * WindowsServerSettings adds nothing to the base class. SettingsNotFoundException is a plain
 * exception with the three usual constructors.
 */
using System;
using System.Collections.Generic;

using Seldevel.Settings.Server;

namespace Seldevel.Settings
{
    public class ServerSettings : SettingsBase
    {
        #region Constructors

        /// <summary>
        /// Allocates the configuration list and each nested settings object so they are non-null
        /// right after construction, while the string properties are not set here.
        /// </summary>
        public ServerSettings()
        {
            Configurations = new List<ServerConfiguration>();
            WebServerSettings = new WebServerSettings();
            EmailSettings = new EmailSettings();
            AdHocSettings = new AdHocSettings();
            DynamicDnsSettings = new DynamicDnsSettings();
            CloudServerSettings = new CloudServerSettings();
            UpdateSettings = new UpdateSettings();
        }

        #endregion

        #region Properties

        [Setting]
        public string DefaultConfigID { get; set; }

        [Setting]
        public string LastSquadGuid { get; set; }

        [Setting]
        public string SentinelSquadGuid { get; set; }

        [Setting(false, Common.ProductOS.NotSpecified, true)]
        public bool DisableOpenLastSquad { get; set; }

        [Setting]
        public string DatabaseFolder { get; set; }

        [Setting]
        public List<ServerConfiguration> Configurations { get; set; }

        [Setting]
        public WebServerSettings WebServerSettings { get; set; }

        [Setting]
        public EmailSettings EmailSettings { get; set; }

        [Setting]
        public AdHocSettings AdHocSettings { get; set; }

        [Setting]
        public DynamicDnsSettings DynamicDnsSettings { get; set; }

        [Setting]
        public CloudServerSettings CloudServerSettings { get; set; }

        [Setting]
        public UpdateSettings UpdateSettings { get; set; }

        /// <summary>
        /// Defaults for this property and the purge settings below are given only through the
        /// Setting attribute's DefaultValue, not assigned in the constructor.
        /// </summary>
        [Setting(DefaultValue = 1)]
        public int FlexStoragePeriod { get; set; }

        [Setting(DefaultValue = false)]
        public bool AutoPurge { get; set; }

        [Setting(DefaultValue = 1)]
        public int AutoPurgePeriod { get; set; }

        [Setting(DefaultValue = 12)]
        public int NumberOfPeriodsToKeep { get; set; }

        [Setting(DefaultValue = false)]
        public bool FlexMigrationEnabled { get; set; }

        #endregion

        /// <summary>
        /// Overrides the SettingsBase member with an empty body, so no extra setup runs for server
        /// settings.
        /// </summary>
        public override void Initialize()
        {
        }
    }

    public class WindowsServerSettings : ServerSettings
    {
        public WindowsServerSettings()
        {
        }
    }

    /// <summary>
    /// Has no access modifier, so it is internal to its assembly.
    /// </summary>
    class SettingsNotFoundException : Exception
    {
        public SettingsNotFoundException()
        {
        }

        public SettingsNotFoundException(string message)
            : base(message)
        {
        }

        public SettingsNotFoundException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
