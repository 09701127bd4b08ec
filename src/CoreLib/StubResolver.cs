/*
 * One route's hop layout: HostIndexes maps hop i+1 to a hosts entry, with the sample range it
 * covers.
 */
namespace CoreLib
{
    public class StubResolver
    {
        public int HopCount { get; set; }
        public int SampleStart { get; set; }
        public int SampleEnd { get; set; }
        public int[] HostIndexes { get; set; }

        public StubResolver()
        {
            HopCount = 0;
            SampleStart = 0;
            SampleEnd = 0;
        }
    }
}
