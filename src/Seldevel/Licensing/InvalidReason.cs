namespace Seldevel.Licensing
{
    /// <summary>
    /// Why a licence was refused. None is the default value: no reason set.
    /// </summary>
    public enum InvalidReason
    {
        None = 0,
        InvalidKeyString,
        InvalidSignature,
        KeyCodeMismatch,
        KeyNotOK,
        KeyMaintenanceExpired,
        MachineIDMismatch,
        VersionMismatch,
        WrongProduct,
        TempKeyExpired,
        BundleExpired,
        StopTimeExpired,
        MaintenanceExpired,
        SubscriptionExpired,
        TrialExpired,
        Overuse,
        ServerCheckRequired,
        EditionNotEntitled,
        EffectiveModeNotEntitled
    }
}
