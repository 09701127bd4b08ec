using System;

namespace CoreLib
{
    /// <summary>
    /// One latency and packet-loss measurement for a host at a fixed timestamp.
    /// </summary>
    public class OutlineType : MethodToken, IDisposable
    {

        private bool hasNonParticipating = false;
        private bool hasStartStop = false;
        /// <summary>
        /// Latency values start at -1, which stands apart from any real measurement that has not
        /// been set.
        /// </summary>
        private float latencyAverage = -1;
        private float jitter = -1;
        private float latencyMaximum = -1;
        private float latencyMinimum = -1;
        /// <summary>
        /// Counts start at zero, so an unset sample reports zero received.
        /// </summary>
        private int lostCount;
        private int sentCount;

        private int hostDbId;
        /// <summary>
        /// Readonly and set only by the constructor, so a sample cannot be moved to another time.
        /// </summary>
        private readonly DateTime timestamp;
        private long routeBitMask;
        private short routeLength;
        private int routeId;

        public OutlineType(DateTime timestamp)
        {

            this.timestamp = timestamp;
        }

        public bool HasNonParticipating
        {
            get { return hasNonParticipating; }
            set { hasNonParticipating = value; }
        }


        public bool HasStartStop
        {
            get { return hasStartStop; }
            set { hasStartStop = value; }
        }


        public float Jitter
        {
            get { return jitter; }
            set { jitter = value; }
        }


        public float LatencyAverage
        {
            get { return latencyAverage; }
            set { latencyAverage = value; }
        }


        public float LatencyMaximum
        {
            get { return latencyMaximum; }
            set { latencyMaximum = value; }
        }


        public float LatencyMinimum
        {
            get { return latencyMinimum; }
            set { latencyMinimum = value; }
        }


        public int LostCount
        {
            get { return lostCount; }
            set { lostCount = value; }
        }


        public int SentCount
        {
            get { return sentCount; }
            set { sentCount = value; }
        }


        /// <summary>
        /// Received count, e.g. 10 sent and 3 lost gives 7; it can go negative if LostCount exceeds
        /// SentCount.
        /// </summary>
        public int UpdateOutline
        {
            get { return SentCount - LostCount; }
        }


        public int HostDbID
        {
            get { return hostDbId; }
            set { hostDbId = value; }
        }

        public DateTime Timestamp
        {
            get { return timestamp; }
        }

        public long RouteBitMask
        {
            get { return routeBitMask; }
            set { routeBitMask = value; }
        }

        public short RouteLength
        {
            get { return routeLength; }
            set { routeLength = value; }
        }

        public int RouteID
        {
            get { return routeId; }
            set { routeId = value; }
        }

        public override string ToString()
        {
            // The format string's placeholders must line up with the label/value pairs that
            // follow.
            return string.Format(StubToken.NavigateCondition(67709), StubToken.NavigateCondition(52003), Timestamp, StubToken.NavigateCondition(67903), HasNonParticipating, StubToken.NavigateCondition(67942), HasStartStop, StubToken.NavigateCondition(67967), Jitter, StubToken.NavigateCondition(67980), LatencyAverage, StubToken.NavigateCondition(68009), SentCount, StubToken.NavigateCondition(68028), LostCount, StubToken.NavigateCondition(68047), RouteBitMask, StubToken.NavigateCondition(68072), RouteLength);
        }

        bool disposed = false;
        /// <summary>
        /// Only flips the disposed flag; derived classes override to release their own resources.
        /// </summary>
        protected virtual void NavigateCondition(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
            }
        }

        public void Dispose()
        {
            NavigateCondition(true);
        }
    }
}
