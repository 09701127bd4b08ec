using System;

namespace CoreLib
{
    /// <summary>
    /// Throttle for hub setting saves: the spacing between saves and where save errors go. Only
    /// its construction is used (MagHubService).
    /// </summary>
    public class LineContext
    {
        private readonly TimeSpan interval;
        private readonly Action<Exception> onError;

        public LineContext(TimeSpan interval, Action<Exception> onError)
        {
            this.interval = interval;
            this.onError = onError;
        }
    }
}
