// Replaces MacAddressVendorLookup.ManufBinResource: opens the vendor table shipped with this assembly (manuf.txt).
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace MacAddressVendorLookup
{
    public static class ManufBinResource
    {
        public static Task<Stream> GetStream()
        {
            Stream stream = typeof(ManufBinResource).GetTypeInfo().Assembly.GetManifestResourceStream("MacAddressVendorLookup.manuf.txt");
            return Task.FromResult(stream);
        }
    }
}
