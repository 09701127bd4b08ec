/*
 * Holds two strings and an integer that XmlSerializer maps to the HostID, IPAddress and Visible
 * attributes; DialogHelper lists these under its TimeGraphs element.
 */
using System.Xml.Serialization;

namespace CoreLib
{
    public class ConnectionStack
    {
        private string _hostID;
        private string _iPAddress;
        private int _visible;

        [XmlAttribute("HostID")]
        public string HostID { get => _hostID; set => _hostID = value; }
        [XmlAttribute("IPAddress")]
        public string IPAddress { get => _iPAddress; set => _iPAddress = value; }
        [XmlAttribute("Visible")]
        public int Visible { get => _visible; set => _visible = value; }
    }
}
