/*
 * Holds one exported comment: its text, the sample index it attaches to, and a host number
 * defaulting to -1.
 */
using System.Xml.Serialization;

namespace CoreLib
{
    public class BuilderDesigner
    {
        public string Comment { get; set; }
        public int SampleNum { get; set; }
        public int HostNum { get; set; }

        public BuilderDesigner()
        {
            Comment = string.Empty;
            SampleNum = 0;
            HostNum = -1;
        }
    }
}
