// Replaces Utils.IPMask (address range that alerts bind to); written from its callers in the alert code.
using System;
using System.Net;

namespace Utils
{
    /// <summary>
    /// An address range written as "address/prefix", "address/mask" or a single address.
    /// ToString gives back the text it was parsed from, which is how it is stored.
    /// </summary>
    public class IPMask
    {
        private readonly string _text;
        private readonly byte[] _network;
        private readonly byte[] _mask;

        internal IPMask(string text)
        {
            _text = text.Trim();
            var parts = _text.Split('/');
            if (parts.Length > 2 || !IPAddress.TryParse(parts[0].Trim(), out var address))
                throw new FormatException($"'{text}' is not an IP address or subnet mask.");

            var bytes = address.GetAddressBytes();
            _mask = new byte[bytes.Length];
            if (parts.Length == 1)
            {
                for (int i = 0; i < _mask.Length; i++)
                    _mask[i] = 0xFF;
            }
            else if (int.TryParse(parts[1].Trim(), out var prefix))
            {
                if (prefix < 0 || prefix > bytes.Length * 8)
                    throw new FormatException($"'{text}' is not an IP address or subnet mask.");
                for (int i = 0; i < _mask.Length; i++)
                {
                    int bits = Math.Max(0, Math.Min(8, prefix - i * 8));
                    _mask[i] = (byte)(0xFF << (8 - bits));
                }
            }
            else if (IPAddress.TryParse(parts[1].Trim(), out var maskAddress) && maskAddress.AddressFamily == address.AddressFamily)
            {
                _mask = maskAddress.GetAddressBytes();
            }
            else
            {
                throw new FormatException($"'{text}' is not an IP address or subnet mask.");
            }

            _network = new byte[bytes.Length];
            for (int i = 0; i < bytes.Length; i++)
                _network[i] = (byte)(bytes[i] & _mask[i]);
        }

        /// <summary>
        /// True when the address lies inside the range.
        /// </summary>
        public bool AllocateSolution(IPAddress address)
        {
            if (address == null)
                return false;
            if (address.IsIPv4MappedToIPv6 && _network.Length == 4)
                address = address.MapToIPv4();
            var bytes = address.GetAddressBytes();
            if (bytes.Length != _network.Length)
                return false;
            for (int i = 0; i < bytes.Length; i++)
            {
                if ((bytes[i] & _mask[i]) != _network[i])
                    return false;
            }
            return true;
        }

        public override string ToString()
        {
            return _text;
        }
    }
}
