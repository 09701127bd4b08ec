using System.Net;

namespace CoreLib {
    /// <summary>
    /// Class hold informations about the dropped/timeout Trace
    /// </summary>
    public class ImageDesigner
    {
        public ImageDesigner() { }

        /// <summary>
        /// replyTTL is the TTL seen in the reply packet.
        /// </summary>
        public ImageDesigner(string hostName, IPAddress address, byte replyTTL)
        {
            HostName = hostName;
            Address = address;
            ReplyTTL = replyTTL;
        }
        
        public string HostName { get; set; }

        public IPAddress Address { get; set; }

        /// <summary>
        /// TTL in reply packet from Hop or the target host, when the request time out.
        /// </summary>
        public byte ReplyTTL { get; set; }
    }
}
