/*
 * Holds a host's ID, names and IP address and derives the text shown for it. Setting either name
 * to null stores an empty string, so the name getters never return null. PreferredName chooses the
 * alias, then the host name, then the IP address; FullDisplayName appends the address in
 * parentheses; ToString and ToText build on PreferredName.
 */
using System;
using System.Net;
using Seldevel.Model;

namespace Seldevel.Model
{
    public abstract class BasicHost : IHost
    {
        public const string UnknownHostName = " -------------- ";

        /// <summary>
        /// Starts at -1, which IsEmpty treats as empty; a value of 0 additionally makes
        /// IsSpecialEmptyHost true.
        /// </summary>
        public int HostID { get; set; } = -1;


        private string _hostName = string.Empty;
        private string _aliasName = string.Empty;

        public BasicHost()
        {

        }
        public string HostName
        {
            get { return _hostName; }
            set { _hostName = value ?? string.Empty; }
        }
        public string AliasName
        {
            get { return _aliasName; }
            set { _aliasName = value ?? string.Empty; }
        }
        public IPAddress IPAddress { get; set; }
        public string PreferredName
        {
            get
            {
                // A non-blank alias wins. Otherwise a blank or UnknownHostName host name falls
                // back to the IP address when one is set and is not IPAddress.None. If not,
                // HostName is returned even when it is blank or the placeholder.
                if (string.IsNullOrWhiteSpace(AliasName))
                {
                    if (string.IsNullOrWhiteSpace(HostName) || HostName == UnknownHostName)
                    {
                        if (IPAddress != null && !IPAddress.Equals(IPAddress.None))
                        {
                            return IPAddress.ToString();
                        }
                    }
                    return HostName;
                }
                else
                {
                    return AliasName;
                }
            }
        }
        public string FullDisplayName
        {
            get
            {
                // Uses IsNullOrEmpty, so a whitespace-only alias is shown here, while
                // PreferredName skips it.
                if (!string.IsNullOrEmpty(AliasName))
                {
                    return $"{AliasName} ({IPAddress.ToString()})";
                }
                else if (!string.IsNullOrEmpty(HostName) && HostName != UnknownHostName)
                {
                    return $"{HostName} ({IPAddress.ToString()})";
                }
                else
                {
                    return IPAddress.ToString();
                }

            }
        }
        public override string ToString()
        {
            return this.PreferredName;
        }
        public string ToText()
        {
            return $"ID:{this.HostID.ToString()}, {this.ToString()}";
        }

        public bool IsSpecialEmptyHost
        {
            get
            {
                return this.HostID == 0;
            }
        }
        public bool IsEmpty()
        {
            return this.HostID <= 0;
        }
    }
}
