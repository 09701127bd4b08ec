namespace CoreLib
{
    public class ComponentInfo
    {
        private int distance;
        private float latency;

        public ComponentInfo(int distance, float latency)
        {
            this.distance = distance;
            this.latency = latency;
        }

        public int Distance { get => distance; set => distance = value; }
        public float Latency { get => latency; set => latency = value; }

        /// <summary>
        /// Two null instances count as equal and one null as unequal. Distance must match exactly,
        /// while latency equality is delegated to LatencyValue.AreClose with the given
        /// tolerance.
        /// </summary>
        public static bool NavigateCondition(ComponentInfo left, ComponentInfo right, float tolerance)
        {
            if (left == null && right == null) return true;
            if (left == null || right == null) return false;

            if (left.Distance != right.Distance) return false;
            return LatencyValue.AreClose(left.Latency, right.Latency, tolerance);
        }
    }
}
