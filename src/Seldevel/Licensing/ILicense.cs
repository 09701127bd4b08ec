using System;
using System.Collections.Generic;

namespace Seldevel.Licensing
{
    /// <summary>
    /// A licence: the decided mode and the inputs it came from. DatabaseScope is the live licence,
    /// RemoteLicense the read-only snapshot handed to clients.
    /// </summary>
    public interface ILicense
    {
        string ID { get; }
        bool Registered { get; }
        bool Entitled { get; }
        bool IsOK { get; }
        bool Applied { get; }
        bool ServerCheckPending { get; }
        string MessageForUser { get; }
        List<LicenseStatusMode> AllowedModes { get; }
        LicenseStatusMode EntitledMode { get; }
        LicenseStatusMode EffectiveMode { get; }
        LicenseStatusMode AttemptedMode { get; }
        EntitlementSource Source { get; }
        InvalidReason InvalidReason { get; }
        SubscriptionStatus SubscriptionStatus { get; }
        bool IsSubscription { get; }
        DateTime SubscriptionRenewalDate { get; }
        bool SubscriptionNeedsServerCheck { get; }
        string LicenseKeyCode { get; }
        DateTime MaintenanceGoodThrough { get; }
        string MaintenanceMessage { get; }
        string MaintenanceURL { get; }
        DateTime IssueDate { get; }
        DateTime? StopDate { get; }
        DateTime ExpirationDate { get; }
        bool ActiveTrial { get; }
        bool TrialExpired { get; }
        int TrialDaysRemaining { get; }
        int DaysRunInTrial { get; }
        DateTime TrialExpirationDate { get; }
        int TrialRunCount { get; }
        DateTime InstallDate { get; }
        string Username { get; }
        string Email { get; }
        int LicenseCount { get; }
        string LicenseCountString { get; }
        string MachineID { get; }
        string ProgramVersion { get; }
        DateTime BuildDate { get; }
        bool SimulatorEnabled { get; }
        string OveruseOverrideKey { get; }
        string OveruseMessage { get; }
        bool CanContinueOveruse { get; }
        string[] DebugInfo { get; }
        Seldevel.ExceptionManagement.ExceptionBundle ExceptionBundle { get; }

        void LockLicense();
        void Apply(LicenseStatusMode effectiveMode);
        void ContinueOveruse();
        void RefreshFromServer();
        bool HasServerFlag(string FlagName);
        string ServerValue(string ParamName);
        bool RegisterPackage();
        bool IsFreeMode();
        bool IsStdMode();
        bool IsProMode();
        bool IsCloudConnectEnabled();
        bool IsMaintenanceActive();
    }
}
