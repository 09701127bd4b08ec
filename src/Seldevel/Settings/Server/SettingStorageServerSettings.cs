/*
 * Declares groups of server-side settings, each a SettingsBase subclass whose properties carry a
 * Setting attribute with a default given either as a string or as a typed value. EmailSettings
 * also hooks serialization. OnSerializing swaps the SMTP password for an encrypted, prefixed form,
 * and OnSerialized puts the plain value back on the object. The OnDeserialized handler turns a
 * prefixed value read from storage back into plain text, so the password is encoded only in the
 * serialized output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Utils;

namespace Seldevel.Settings.Server
{
    public class AdHocSettings : SettingsBase
    {
        [Setting("false")]
        public bool StartNewSessionsAdHocMode { get; set; }

        [Setting("true")]
        public bool PersistAdHocsOverTime { get; set; }

        [Setting("5")] //minutes where it's persisted, but not yet changed to regular target
        public double PersistTimeThresholdMinutes { get; set; }
    }

    public class CloudServerSettings : SettingsBase
    {
        [Setting("false")]
        public bool IsMagnetoClient { get; set; }

        [Setting("")]
        public string MagnetoConfigProtocolUrl { get; set; }

        [Setting("false")]
        public bool IsSentinelClient { get; set; }

        [Setting("")]
        public string AgentLinkID { get; set; }

        [Setting("")]
        public string AgentName { get; set; }

        [Setting("")]
        public string SentinelConfigProtocolUrl { get; set; }

        /// <summary>
        /// True only when the beta enablement URL begins with the constant held on SettingStorage;
        /// SettingStorage.UseMagHubConfigUrl refuses Magneto links unless this holds.
        /// </summary>
        public bool IsCloudConnectBetaEnabled() => BetaEnablementProtocolUrl.StartsWith(SettingStorage.ENABLE_CLOUDCONNECT_BETA);

        [Setting("")]
        public string BetaEnablementProtocolUrl { get; set; }

        /// <summary>
        /// Address of the Cloud Connect web service (licence activation, agent links); by default this machine.
        /// </summary>
        [Setting("http://localhost/")]
        public string CloudConnectUrl { get; set; }
    }

    public class DynamicDnsSettings : SettingsBase
    {
        [Setting("1")]
        public int UpdateMode { get; set; }

        [Setting("5")]
        public double RefreshIntervalMinutes { get; set; }

        [Setting(true)]
        public bool CreateComment { get; set; }
    }

    public class EmailSettings : SettingsBase
    {
        private const string ENCRYPTION_PASSWORD = "ENCRYPTION_PASSWORD_PLACEHOLDER";
        private const string PASS_ENCODED_PREFIX = "enc::::";
        /// <summary>
        /// Plain-text password kept by OnSerializing so that OnSerialized can restore it; null when
        /// no swap is pending.
        /// </summary>
        private string _origSmptPass = null;

        [Setting]
        public string ReturnAddress { get; set; }

        [Setting]
        public string SmtpServer { get; set; }

        [Setting("25")]
        public int ServerPort { get; set; }

        [Setting("false")]
        public bool UseSmtpAuth { get; set; }

        [Setting]
        public string SmtpServerUsername { get; set; }

        [Setting]
        public string SmtpServerPassword { get; set; }

        [Setting("true")]
        public bool UseStartTls { get; set; }

        #region Cryptography
        /// <summary>
        /// Only non-blank passwords are encoded. The stored form is the prefix, the UTF-32 byte
        /// count, a separator and the Base64 of the encrypted bytes; a 3-character password is 12
        /// UTF-32 bytes, giving enc::::12:::: followed by the Base64 text.
        /// </summary>
        public override void OnSerializing()
        {
            if (!String.IsNullOrWhiteSpace(SmtpServerPassword))
            {
                _origSmptPass = SmtpServerPassword;

                var rawPassword = System.Text.Encoding.UTF32.GetBytes(SmtpServerPassword);
                var tag = Conversion.Default.Encrypt(rawPassword, ENCRYPTION_PASSWORD);
                
                SmtpServerPassword = string.Format("{0}{1}::::{2}", PASS_ENCODED_PREFIX, rawPassword.Count(), Convert.ToBase64String(tag));
            }
        }

        public override void OnSerialized()
        {
            // Restores the plain password after serialization so the in-memory object keeps the
            // usable value; nothing happens when no swap was made.
            if (_origSmptPass != null)
            {
                SmtpServerPassword = _origSmptPass;
                _origSmptPass = null;
            }
        }

        [OnDeserialized]
        internal void DecryptSmtpPassword(StreamingContext ctx)
        {
            // Values without the prefix are kept as they are, so a plain-text password in storage
            // still loads. For enc::::12::::<Base64>, removing the prefix leaves 12::::<Base64>,
            // and splitting at the first separator yields 12 and the Base64 part.
            if (!String.IsNullOrWhiteSpace(SmtpServerPassword))
            {
                if (SmtpServerPassword.StartsWith(PASS_ENCODED_PREFIX))
                {
                    var idxPwdLen = SmtpServerPassword.Remove(0, PASS_ENCODED_PREFIX.Length);
                    var idxPwd = idxPwdLen.Split(new string[] { "::::" }, 2, System.StringSplitOptions.None);

                    var pwdLen = int.Parse(idxPwd[0]);
                    var encryptedBytes = Convert.FromBase64String(idxPwd[1]);

                    // Only the first pwdLen decrypted bytes are decoded, so any bytes Decrypt
                    // returns beyond the recorded length are dropped before UTF-32 decoding.
                    var p8s = Conversion.Default.Decrypt(encryptedBytes, ENCRYPTION_PASSWORD);
                    SmtpServerPassword = System.Text.Encoding.UTF32.GetString(p8s.Take(pwdLen).ToArray());
                }
            }
        }
        #endregion
    }

    public class UpdateSettings : SettingsBase
    {
        [Setting(false)]
        public bool AutoUpdateEnabled { get; set; }

        [Setting(1)]
        public int CheckEveryDays { get; set; }

        [Setting("")]
        public string DownloadFolder { get; set; }
    }

    public class WebServerSettings : SettingsBase
    {
        [Setting("false")]
        public bool ServerEnabled { get; set; }

        [Setting("7464")]
        public int Port { get; set; }

        [Setting("true")]
        public bool Authenticate { get; set; }

        [Setting]
        public string Username { get; set; }

        [Setting]
        public string Password { get; set; }
    }
}
