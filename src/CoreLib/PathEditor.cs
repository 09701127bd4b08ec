using System;

namespace CoreLib {
    /// <summary>
    /// Event data for one hop reply within a trace.
    /// </summary>
    public class PathEditor : EventArgs
    {
        public PathEditor() { }
        int traceNum;
        public int TraceNum
        {
            get { return traceNum; }
            set { traceNum = value; }
        }

        /// <summary>
        /// Address and name of the hop that replied or timed out.
        /// </summary>
        ImageDesigner hostInfo;
        public ImageDesigner HostInfo
        {
            get { return hostInfo; }
            set { hostInfo = value; }
        }

        byte hopNum;
        /// <summary>
        /// Received Hop number
        /// </summary>
        public byte HopNum
        {
            get { return hopNum; }
            set { hopNum = value; }
        }

        float latency;
        /// <summary>
        /// Roundtrip time in millisecounds
        /// </summary>
        public float Latency
        {
            get { return latency; }
            set { latency = value; }
        }

        bool traceComplete;
        /// <summary>
        /// marks the end of a trace. true = this is the last Hop
        /// </summary>
        public bool TraceComplete
        {
            get { return traceComplete; }
            set { traceComplete = value; }
        }

    }
}
