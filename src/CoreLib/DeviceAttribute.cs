/*
 * Accumulates latency statistics for one time bucket of trace samples. RegisterPackage takes one
 * latency at a time and sorts it as lost, skipped or measured, updating the counts, minimum,
 * maximum and a running average. The derived properties then report the loss percentage and
 * whether the bucket holds usable data. The route fields and sample index range are only stored
 * for callers, and Dispose just sets a flag.
 */
using Remoting;
using System;
using Seldevel.Model;

namespace CoreLib
{
    [ConstructClass(ConstructType.ORMObject)]
    public class DeviceAttribute : IDataPointBucket
    {
        public long Period { get; set; }

        public bool IsStartTrace { get; set; }

        public int UnitNumber { get; set; }

        public float FirstLatency { get; set; }

        public float LatencyMinimum { get; set; }

        public float LatencyMaximum { get; set; }

        public float Jitter { get; set; }

        public bool UpdateOutline
        {
            get
            {
                return LatencyValue.IsLost(FirstLatency);
            }
        }

        public bool FirstIsNotParticipating
        {
            get
            {
                return LatencyValue.IsSkipped(FirstLatency);
            }
        }

        /// <summary>
        /// This is the value before any measured latency arrives. RegisterPackage multiplies it by
        /// a LatencyCount of zero on the first sample.
        /// </summary>
        private float averageLatency = LatencyValue.NotMeasured;
        public float AverageLatency
        {
            get
            {
                return averageLatency;
            }
            set
            {
                averageLatency = value;
            }
        }

        public short LatencyCount { get; set; }

        public bool HasNotParticipating { get; set; }

        public float LostPacketPc
        {
            get
            {
                // With no measured samples the result is all or nothing: any loss gives 100 and
                // none gives 0, which avoids dividing zero by zero.
                if (LatencyCount == 0)
                {
                    if (LostPacketCount > 0)
                        return 100;
                    else
                        return 0;
                }
                // Loss is a share of all packets seen. For example, 3 measured and 1 lost gives
                // 100*1/4 = 25.
                return 100f * LostPacketCount / (LatencyCount + LostPacketCount);
            }
        }

        public short LostPacketCount { get; set; }

        public bool AllocateSolution
        {
            get
            {
                return LostPacketCount > 0;
            }
        }

        public bool HasData
        {
            get
            {
                // Needs at least one measured latency and no skipped sample, so a single skipped
                // sample marks the whole bucket as having no data.
                if (LatencyCount <= 0)
                {
                    return false;
                }
                return !HasNotParticipating;
            }
        }

        public void RegisterPackage(float latency)
        {
            short count;

            // A lost packet only raises the lost count; minimum, maximum and average stay
            // unchanged.
            if (LatencyValue.IsLost(latency))
            {
                count = LostPacketCount; LostPacketCount = (short)(count + 1);
                return;
            }

            // A skipped sample only sets the flag and counts as neither measured nor lost.
            if (LatencyValue.IsSkipped(latency))
            {
                HasNotParticipating = true;
                return;
            }

            // A minimum or maximum of exactly 0 is treated as unset, so the first measured latency
            // seeds both.
            if (LatencyMinimum == 0f || latency < LatencyMinimum) { LatencyMinimum = latency; }
            if (LatencyMaximum == 0f || latency > LatencyMaximum) { LatencyMaximum = latency; }

            float sum;
            // The previous total is rebuilt as average times count. For example, an average of 10
            // over 2 samples plus 16 gives a sum of 36, a count of 3 and an average of 12.
            sum = AverageLatency * (float)LatencyCount + latency;

            count = (short)(LatencyCount + 1); LatencyCount = count;
            AverageLatency = sum / count;
            
            // A NaN average is replaced by the not-measured marker so that it does not carry into
            // later samples.
            if (float.IsNaN(AverageLatency)) { AverageLatency = LatencyValue.NotMeasured; }
        }

        public int SampleSetIndexEnd { get; set; }

        public int SampleSetIndexStart { get; set; }

        public long RouteBitMask { get; set; }

        public short RouteLength { get; set; }

        public float[] RouteHostLatencies { get; set; }

        public short[] RouteHostSentCount { get; set; }

        public short[] RouteHostLostCount { get; set; }

        bool _isDisposed = false;

        protected virtual void NavigateCondition(bool disposing)
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            NavigateCondition(true);
        }

        #endregion
    }
}
