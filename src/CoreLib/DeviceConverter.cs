/*
 * Holds one internal static SQLitePCL provider, shared by code in this assembly.
 */
using SQLitePCL;

namespace CoreLib
{
    internal sealed class DeviceConverter
    {
        internal static ISQLite3Provider captionInstance;
    }
}
