using System;
using Remoting;

namespace Seldevel.Common
{
    [Contract(1)]
    public interface IDateTimeRange
    {
        [Member(1)]
        DateTime Start { get; set; }
        [Member(2)]
        DateTime End { get; set; }
    }

    [Contract(1)]
    public interface ITemporalRange
    {
        [Member(1)]
        TimeSpan Period { get; }
        [Member(2)]
        DateTime StartDatime { get; }
        [Member(3)]
        DateTime EndDatime { get; }
    }
}
