namespace MetaUI
{
    /// <summary>
    /// Paths and names of the settings screen tree. The merged tree holds the client settings
    /// under their type name and the server settings under theirs; a configuration's own
    /// settings are found by name below its node.
    /// </summary>
    public static class Paths
    {
        public const string ClientSection = "ClientSettings";
        public const string ClientConfigurations = ClientSection + ".Configurations";
        public const string PingserverConfigurations = "ServerSettings.Configurations";

        public const string IdOfConfiguration = "ID";
        public const string UserDisplayName = "Name";
        public const string SharedConfig = "Shared";

        public const string PingService = "Engine";
        public const string ActivePingservices = "PingTypeID";
        public const string CurrentPingserviceSettings = "PacketGenSettings";
    }
}
