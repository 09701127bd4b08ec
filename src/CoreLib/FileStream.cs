/*
 * One host's latency series, whose list positions line up with global sample indexes shifted by
 * StartOffset. NavigateCondition pads gaps with a fill value and counts each pad in SampleCount.
 */
using System.Collections.Generic;

namespace CoreLib
{
    public class FileStream
    { 
        public string IPAddress { get; set; } = string.Empty;
        public string HostName { get; set; } = string.Empty;
        public string UniqueID { get; set; }

        public int HostID { get; set; }
        public int SampleCount { get; set; }
        public int StartOffset { get; set; }
        public List<short> Latencies { get; set; }

        public List<short> LatencyFractions { get; set; }

        public void NavigateCondition(int sampleIndex, short fillValue)
        {
            while (Latencies.Count + StartOffset < sampleIndex)
            {
                Latencies.Add(fillValue);
                SampleCount++;
            }
        }
    }
}
