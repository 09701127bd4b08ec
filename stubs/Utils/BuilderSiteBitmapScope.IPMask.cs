// Replaces the IP-mask parser of Utils.BuilderSiteBitmapScope (address helpers); only the member the alert store calls.
namespace Utils
{
    public partial class BuilderSiteBitmapScope
    {
        /// <summary>
        /// Parses the stored text form of an IPMask; throws FormatException when it is not one.
        /// </summary>
        public static IPMask RegisterTextFile(string mask)
        {
            return new IPMask(mask);
        }
    }
}
