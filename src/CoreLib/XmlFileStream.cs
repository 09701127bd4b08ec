/*
 * Plain data holder: a mutable AssemblyTree list and two initialized public fields, no behavior.
 */
using System.Collections.Generic;

namespace CoreLib
{

    public class XmlFileStream
    {
        public List<AssemblyTree> captionInstance = new List<AssemblyTree>();

        public long xz = -1;

        public string ya = string.Empty;


    }

}
