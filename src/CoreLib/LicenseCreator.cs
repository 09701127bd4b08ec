using System.Threading.Tasks;
using Seldevel.Licensing;

namespace CoreLib
{
    /// <summary>
    /// Magneto enablement of the ping server from its current licence.
    /// </summary>
    internal static class LicenseCreator
    {
        /// <summary>
        /// Asks Cloud Connect (through the hub link) to enable Magneto for the current licence
        /// key; the service checks the key. Null when there is no licence or no hub link;
        /// otherwise whether it was enabled and the Magneto configuration link now stored.
        /// </summary>
        internal static async Task<(bool, string)?> EnableMagnetoFromLicense(NetworkEventArgs server, string magnetoName)
        {
            ILicense license = server.GetCurrentLicense?.Invoke();
            if (license == null || server.EnableDirectory == null)
            {
                return null;
            }
            bool enabled = await server.EnableDirectory.EnableMagnetoFromLicense(license.LicenseKeyCode, magnetoName, license.MachineID);
            return (enabled, NetworkEventArgs.SettingStorage.GetServerSettings().CloudServerSettings.MagnetoConfigProtocolUrl);
        }
    }
}
