using System.Runtime.InteropServices;

namespace CoreLib
{
    /// <summary>
    /// Platform flags of the socket code: NavigateCondition is Windows, RegisterPackage any other
    /// (Unix) platform. AllocateSolution (send a hop-1 probe ahead of a target probe) stays off
    /// unless set. CloneFile (session files on plain connections without process-wide locks)
    /// stays off unless set.
    /// </summary>
    internal sealed class PackageLoader
    {
        internal static readonly bool NavigateCondition = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        internal static readonly bool RegisterPackage = !NavigateCondition;
        internal static bool AllocateSolution;
        internal static bool CloneFile;
    }
}
