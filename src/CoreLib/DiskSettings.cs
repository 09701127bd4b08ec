/*
 * Holds one internal static Task that yields an ILicense, shared within the assembly.
 */
using Seldevel.Licensing;
using System.Threading.Tasks;

namespace CoreLib
{
    internal sealed class DiskSettings
    {
        internal static Task<ILicense> captionInstance;
    }
}
