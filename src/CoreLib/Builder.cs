using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// The arguments of a summary's SummaryChanged event.
    /// </summary>
    public class Builder : ISummaryChangedEventArgs
    {
        public string SummaryGuid { get; set; }

        public SummaryChangeType ChangeType { get; set; }

        public string CollectorID { get; set; }

        public int HostID { get; set; }
    }
}
