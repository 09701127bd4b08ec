namespace Seldevel.Licensing
{
    /// <summary>
    /// Where a licence entitlement came from.
    /// </summary>
    public enum EntitlementSource
    {
        None = 0,
        Bundle,
        KeyCode,
        Trial
    }
}
