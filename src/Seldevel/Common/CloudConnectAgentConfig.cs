/*
 * Settable holder for three strings: a machine ID, an agent name and a config link ID.
 */
namespace Seldevel.Common
{
    public class CloudConnectAgentConfig
    {
        public CloudConnectAgentConfig()
        {
        }

        public string MachineID { get; set; }

        public string AgentName { get; set; }

        public string ConfigLinkID { get; set; }
    }
}
