namespace Seldevel.Licensing
{
    /// <summary>
    /// Subscription state of a licence. None is the default value: no status known.
    /// </summary>
    public enum SubscriptionStatus
    {
        None = 0,
        Cancelled,
        Terminated,
        ExpiredNoServer
    }
}
