/*
 * Carries the details of a trace that has started: its timestamp, interval, collector ID and
 * sequence number, each in a plain backing field. The only constructor takes no arguments, so
 * callers set every property after creation.
 */
using Remoting;
using System;
using Seldevel.Model;

namespace CoreLib {
    [ConstructClass(ConstructType.ORMObject)]
    public class ImageList : INextTraceStartedEventArgs
    {
        DateTime traceDatime;
        public DateTime TraceDatime
        {
            get { return traceDatime; }
            set { traceDatime = value; }
        }

        TimeSpan traceInterval;
        public TimeSpan TraceInterval
        {
            get { return traceInterval; }
            set { traceInterval = value; }
        }

        string collectorID;
        public string CollectorID
        {
            get { return collectorID; }
            set { collectorID = value; }
        }
        int traceNumber;
        public int TraceNumber
        {
            get { return traceNumber; }
            set { traceNumber = value; }
        }

        public ImageList() { }
    }
}
