// Replaces MacAddressVendorLookup.MacVendorInfo (one vendor table entry); only the members callers use.
namespace MacAddressVendorLookup
{
    public class MacVendorInfo
    {
        public MacVendorInfo(string organization)
        {
            Organization = organization;
        }

        public string Organization { get; private set; }
    }
}
