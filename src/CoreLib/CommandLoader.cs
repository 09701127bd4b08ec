/*
 * Holds three strings that XmlSerializer reads and writes as the TargetID, HostID and IP
 * attributes of one element, and has no other behaviour.
 */
using System.Xml.Serialization;

namespace CoreLib
{
    public class CommandLoader
    {
        private string _targetID;
        private string _hostID;
        private string _iP;

        [XmlAttribute("TargetID")]
        public string TargetID { get => _targetID; set => _targetID = value; }
        [XmlAttribute("HostID")]
        public string HostID { get => _hostID; set => _hostID = value; }
        [XmlAttribute("IP")]
        public string IP { get => _iP; set => _iP = value; }
    }
}
