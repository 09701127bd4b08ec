using System.Threading.Tasks;

namespace Seldevel.Licensing
{
    /// <summary>
    /// The remotable licence service: hands out the current licence, validates keys and applies
    /// a licence by its ID.
    /// </summary>
    public interface ILicenseService
    {
        /// <summary>
        /// The mode kept in the stored licence state (used when a licence is applied with None).
        /// </summary>
        LicenseStatusMode CloseDialog { get; }

        ILicense GetCurrent();
        Task<ILicense> ValidateLicenseKey(string licenseKey, string username, string email, string overuseOverride);
        void ApplyLicense(string licenseID, LicenseStatusMode mode);
        void ContinueOveruse(string licenseID);
        void RefreshFromServer(string licenseID);
        string[] GetDebugInfo(bool incBundleValues = true, bool includeKey = true);
    }
}
