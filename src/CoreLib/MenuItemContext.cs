using System;

namespace CoreLib
{
    /// <summary>
    /// A scheduled trace start: BitmapProvider calls Callback once QueueTree time reaches When.
    /// </summary>
    public class MenuItemContext
    {
        public bool IsStartTrace { get; set; }
        public TraceScheduledHandler Callback { get; set; }
        public string CollectorID { get; set; }
        public TimeSpan TraceInterval { get; set; }
        public int MostRecentHopCount { get; set; }
        public long When { get; set; }
        public DateTime ForcePausedTreshold { get; set; }
    }
}
