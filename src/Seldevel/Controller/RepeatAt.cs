namespace Seldevel.Controller
{
    /// <summary>
    /// How a scheduled trace repeats. CollectorSettings takes it but does not store it yet.
    /// </summary>
    public enum RepeatAt
    {
        None
    }
}
