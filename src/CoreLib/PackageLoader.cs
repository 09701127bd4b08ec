namespace CoreLib
{
    internal sealed class PackageLoader
    {
        internal static bool AllocateSolution;
    }
}
