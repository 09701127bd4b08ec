using System;

namespace CoreLib
{
    /// <summary>
    /// A client's request for the samples of a time range (ViewInvoker.EnsureSampleRangeLoaded):
    /// when it was made and how far back it loaded. The sample trimmer keeps what recent
    /// requests loaded.
    /// </summary>
    public class SampleRangeRequest
    {
        public DateTime DateRequested { get; set; }
        public DateTime LoadedTo { get; set; }
    }
}
