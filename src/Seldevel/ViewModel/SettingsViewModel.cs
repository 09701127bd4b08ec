/*
 * Builds and edits the settings screen's model by combining frontend (client) settings from local
 * storage with server settings and layout traits fetched from a ping server. Load runs the whole
 * pipeline: it reads the layout and client settings, merges the server's traits into the layout,
 * reconciles client configurations against server configurations, then places both trees under one
 * merged root in Settings. The configuration commands keep two parallel lists,
 * PingserverConfigurations and ClientConfigurations, whose entries pair up only by a shared ID.
 * Save pushes the edited tree back into the client settings object and storage, then sends the
 * server section to the ping server.
 */
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Settings;
using MetaUI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Seldevel.ViewModel
{
    public class SettingsViewModel
    {
        /// <summary>
        /// The configuration node that GetPingType, SetInitialPingType and SetPingType read and
        /// write. SetInitialPingType and SetPingType index into it without a null check, so it must
        /// be assigned before they are called.
        /// </summary>
        MetaSetting _currentConfigMeta;

        /// <summary>
        /// Client configurations removed from view by PrepareClientConfigurations because they have
        /// no matching server configuration. Save appends them back to the client settings so they
        /// are still persisted.
        /// </summary>
        List<ClientConfiguration> _hiddenClientConfigs
            = new List<ClientConfiguration>();

        public MetaSetting CurrentConfigMeta
        {
            get { return _currentConfigMeta; }
            set { _currentConfigMeta = value; }
        }

        public event Action<string> PingTypeChanged;
        public event Action OnReloadPageNeeded;

        /// <summary>
        /// Holds the template from the last successful SetPingType call; it keeps its previous
        /// value when the ping type lookup returns nothing.
        /// </summary>
        public string PingTypeTemplate;

        ClientSettings _clientSettings;

        /// <summary>
        /// Assigned by Load from the stored layout; MergeLayouts and SetPingType add traits to it.
        /// </summary>
        public TraitTree TraitTree;

        MetaSettings _metaSettings;
        public MetaSettings Settings
        {
            get { return _metaSettings; }
            // Every time a new settings tree is assigned, it is handed to TraitTree as well, so
            // the layout always refers to the current tree.
            set
            {
                _metaSettings = value;

                if (TraitTree != null)
                    TraitTree.Settings = Settings;
            }
        }

        SettingStorage _storage;
        IPingServer _pingServer;
        Func<ILicense> _currentLicenseGetter;

        public SettingsViewModel(
            Func<ILicense> currentLicenseGetter,
            IPingServer pingServer,
            SettingStorage storage )
        {
            _storage = storage;
            _pingServer = pingServer;
            _currentLicenseGetter = currentLicenseGetter;
        }

        /// <summary>
        /// Replaces or appends top-level traits: each incoming root child drops the first existing
        /// root child with equal Name, SettingPath, Type and DisplayName, then is added at the end.
        /// For example, with existing children A, B, C and an incoming B', the result is A, C, B'.
        /// Nothing is merged when either tree lacks a root or root children.
        /// </summary>
        public void MergeLayouts( TraitTree incomingTree )
        {            
            if ( incomingTree?.Root != null && incomingTree.Root.Children != null )
            {
                if ( TraitTree?.Root != null && TraitTree.Root.Children != null )
                {
                    foreach ( var incomingRootChild in incomingTree.Root.Children )
                    {
                        Trait oldFoundTrait = null;
                        foreach ( var oldTrait in TraitTree.Root.Children )
                        {
                            if ( oldTrait.Name          == incomingRootChild.Name
                                 && oldTrait.SettingPath == incomingRootChild.SettingPath
                                 && oldTrait.Type        == incomingRootChild.Type
                                 && oldTrait.DisplayName == incomingRootChild.DisplayName )
                            {
                                oldFoundTrait = oldTrait;
                                break;
                            }
                        }

                        if ( oldFoundTrait != null )
                        {
                            TraitTree.Root.Children.Remove( oldFoundTrait );
                        }                            

                        TraitTree.Root.AddChild( incomingRootChild );
                    }
                }
            }
        }

        //since PingserverConfigurations will be merged with ClientConfigurations on the Frontend
        //the builtin client configurations must be removed from the serversettings and extracted.
        //otherwise they would be overwritten on save with the pingserver values, which might me incomplete
        //all other client configurations will be removed from the frontend temporarily
        public void PrepareClientConfigurations( MetaSettings serverSettings )
        {
            //configurations are split into two phases

            //first: list all configuration IDs that are known by the server with / unknown by frontend
            var pingserverConfigs = serverSettings.GetSetting( Paths.PingserverConfigurations );
            var excludedServerConfigIDs = new List<MetaSetting>();
            //if frontend is pro mode then add all ids
            if ( _currentLicenseGetter().IsProMode()
                 || pingserverConfigs.Children.Count < 2 )
            {
                excludedServerConfigIDs.AddRange( pingserverConfigs.Children );
            }
            //if frontend is free mode then only add the default server configuration
            else
            {
                excludedServerConfigIDs.Add( pingserverConfigs.Children[0] );
            }

            //second: remove all Configurations, that are unknown by the server (other pro and free version versions)
            var frontedConfigurations = new List<ClientConfiguration>();
            // The client list is copied and emptied, then refilled only with configurations whose
            // ID matches a kept server configuration.
            frontedConfigurations.AddRange( _clientSettings.Configurations );
            _clientSettings.Configurations.Clear();

            foreach ( var clientConfig in frontedConfigurations )
            {
                var aciveConfig = false;
                //activeconfig
                foreach ( var id in excludedServerConfigIDs )
                {
                    var config = id.GetSetting( Paths.IdOfConfiguration );
                    if ( config != null && config.GetValue<string>() == clientConfig.ID )
                    {
                        _clientSettings.Configurations.Add( clientConfig );
                        // Removing the matched entry means each server configuration claims at
                        // most one client configuration, and what remains afterwards is exactly
                        // the set with no client counterpart. Modifying the list here is allowed
                        // only because the loop breaks immediately.
                        excludedServerConfigIDs.Remove( id );
                        aciveConfig = true;
                        break;
                    }
                }

                // A client configuration with no match, including a second one with an already
                // claimed ID, is set aside rather than dropped.
                if ( !aciveConfig )
                {
                    _hiddenClientConfigs.Add( clientConfig );
                }
            }
            
            //all id's not found in frontend are added as new client configuration to client settings
            foreach ( var excludedConfig in excludedServerConfigIDs )
            {
                // Builds a client configuration from the server entry's shared configuration, ID
                // and display name, so every kept server configuration has a client counterpart
                // before the trees are merged.
                var captionInstance = excludedConfig;

                var id = captionInstance.GetSetting( Paths.IdOfConfiguration );
                var sconfig = new SharedConfiguration();
                captionInstance.GetSetting( Paths.SharedConfig ).Save(sconfig);
                
                var newClientConfig = new ClientConfiguration( sconfig );
                
                newClientConfig.ID = id.GetValue<string>();
                newClientConfig.Name = captionInstance.GetSetting( Paths.UserDisplayName ).GetValue<string>();

                if ( string.IsNullOrWhiteSpace(newClientConfig.Name) )
                {
                    newClientConfig.Name = "Default";
                }
                newClientConfig.DisplaySettings = new DisplaySettings(newClientConfig);
                _clientSettings.Configurations.Add( newClientConfig );
            }
        }

        /// <summary>
        /// Merges the FrontEnd with ServerSettings
        /// all Frontend Related Settings are received from SettingStorage::GetClientSettings
        /// all Server related Settings are received from serverSettings
        /// incoming ClientSettings are saved in _clientSettings
        /// </summary>
        /// <param name="serverSettings"></param>
        public void MergeSettings( MetaSettings serverSettings )
        {
            //frontend
            var frontendSettings = new MetaSettings();
            // Reads the client settings after PrepareClientConfigurations has changed their
            // configuration list, so the frontend tree contains only the configurations that
            // remain visible.
            frontendSettings.Load(_clientSettings);

            //create
            var mergedSettings = new MetaSettings();
            // The merged root has the frontend tree as its first child and, when present, the
            // server tree as its second; the Paths lookups used elsewhere resolve against this
            // combined root.
            mergedSettings.Root.AddChild( frontendSettings.Root );
            
            if ( serverSettings != null )
                mergedSettings.Root.AddChild( serverSettings.Root );


            Settings = mergedSettings;
        }

        public bool CanMoveConfigUp( MetaSetting clientSettings )
        {
            // IndexOf returns -1 for a node not in the list, so an unknown node is never movable
            // up.
            if ( this.Settings[Paths.PingserverConfigurations].Children.IndexOf(clientSettings) > 0 )
                return true;
            else
                return false;
        }

        public bool CanMoveConfigDown( MetaSetting clientSettings )
        {
            // Example: with three configurations, index 2 gives 2 < 2, which is false, so the last
            // one cannot move down.
            if ( this.Settings[Paths.PingserverConfigurations].Children.IndexOf(clientSettings) < this.Settings[Paths.PingserverConfigurations].Children.Count-1 )
                return true;
            else
                return false;
        }

        /// <summary>
        /// The argument is not used; the answer depends only on whether more than one server
        /// configuration exists, so the last one can never be removed.
        /// </summary>
        public bool CanRemoveConfig( MetaSetting ClientSetting )
        {
            int children = this.Settings.GetSetting( Paths.PingserverConfigurations )
                .Children
                .Count();

            return children > 1;
        }

        /// <summary>
        /// Moves the entry with this ID one place up in each list on its own; if the two lists hold
        /// it at different positions, each moves relative to its own neighbours.
        /// </summary>
        public void MoveConfigUp( string configId )
        {

            var config = SearchConfigForID( Paths.PingserverConfigurations, configId );
            if ( config != null )
            {
                var parent = config.Parent;
                var npos = parent.Children.IndexOf( config );
                if ( npos > 0 )
                {
                    parent.Children.Remove( config );
                    parent.Children.Insert( npos - 1, config );
                }
            }
            config = SearchConfigForID( Paths.ClientConfigurations, configId );
            if ( config != null )
            {
                var parent = config.Parent;
                var npos   = parent.Children.IndexOf( config );
                if ( npos > 0 )
                {
                    parent.Children.Remove( config );
                    parent.Children.Insert( npos - 1, config );
                }
            }
        }

        /// <summary>
        /// Mirror of MoveConfigUp; the upper bound check leaves an entry already at the end in
        /// place.
        /// </summary>
        public void MoveConfigDown( string configId )
        {
            var config = SearchConfigForID( Paths.PingserverConfigurations, configId );
            if ( config != null )
            {
                var parent = config.Parent;
                var npos   = parent.Children.IndexOf( config );
                if ( npos >= 0 && npos < parent.Children.Count - 1 )
                {
                    parent.Children.Remove( config );
                    parent.Children.Insert( npos + 1, config );
                }
            }
            config = SearchConfigForID( Paths.ClientConfigurations, configId );
            if ( config != null )
            {
                var parent = config.Parent;
                var npos   = parent.Children.IndexOf( config );
                if ( npos >= 0 && npos < parent.Children.Count - 1 )
                {
                    parent.Children.Remove( config );
                    parent.Children.Insert( npos + 1, config );
                }
            }
        }

        /// <summary>
        /// Returns the first child under the given path whose ID value equals matchId, or null when
        /// the path, its children or a match is missing. Children without an ID node are skipped by
        /// the null-conditional access.
        /// </summary>
        public MetaSetting SearchConfigForID( string path, string matchId )
        {
            var configList = Settings[path];
            if ( configList != null )
            {
                if ( configList.Children != null )
                {
                    foreach ( var i in configList.Children )
                    {
                        if ( i[Paths.IdOfConfiguration]?.ValueStr == matchId )
                        {
                            return i;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Removes the first entry with this ID from each list; the break is required because
        /// RemoveAt shifts later entries down, and it also means duplicate IDs are removed one per
        /// call. Unlike SearchConfigForID, an entry without an ID node throws here.
        /// </summary>
        public void RemoveConfigID( string ConfigID )
        {
            var PingServerConfigs = Settings[Paths.PingserverConfigurations];
            for ( int index = 0
                  ; index < PingServerConfigs.Children.Count()
                  ; index++ )
            {
                if ( PingServerConfigs.Children[index][Paths.IdOfConfiguration].ValueStr == ConfigID )
                {
                    PingServerConfigs.Children.RemoveAt(index);
                    break;
                }
            }

            var ClientConfigs = Settings[Paths.ClientConfigurations];
            for ( int index = 0
                  ; index < ClientConfigs.Children.Count()
                  ; index++ )
            {
                if ( ClientConfigs.Children[index][Paths.IdOfConfiguration].ValueStr == ConfigID )
                {
                    ClientConfigs.Children.RemoveAt(index);
                    break;
                }
            }
        }

        public string CreateNewConfig()
        {
            var clientConfig = new ClientConfiguration(new SharedConfiguration());
            // A fresh GUID string is the only link between the two trees created below.
            clientConfig.ID = Guid.NewGuid().ToString();
            clientConfig.Name = "New configuration";

            // The client-side tree goes under ClientConfigurations and the server template under
            // PingserverConfigurations. The pairing is kept only through the shared ID.
            var clientSettings = new MetaSettings(clientConfig);
            this.Settings
                .GetSetting( Paths.ClientConfigurations )
                .AddChild( clientSettings.Root );

            var serverSettings = _pingServer.GetNewServerConfig();
            serverSettings
                .GetSetting(Paths.IdOfConfiguration)
                .SetValue( clientConfig.ID );

            this.Settings
                .GetSetting( Paths.PingserverConfigurations )
                .AddChild( serverSettings.Root );

            return clientConfig.ID;
        }

        /// <summary>
        /// The first lookup searches PingserverConfigurations and the second ClientConfigurations,
        /// despite the variable names. Both copies get the new ID and the name from the ping server
        /// entry plus " Clone", for example "Office" becomes "Office Clone". If only the second
        /// lookup fails, the first copy has already been added before the exception is thrown.
        /// </summary>
        public string CloneConfigID( string cloneID )
        {
            var newID = Guid.NewGuid().ToString();
            var clientConfig =
                SearchConfigForID( Paths.PingserverConfigurations, cloneID );

            if ( clientConfig == null )
                throw new Exception( $"Configuration with ID: {cloneID} not found!" );

            var clientSettings = clientConfig.Copy( new MetaSetting(), false );
            clientSettings[Paths.IdOfConfiguration].SetValue(newID);
            clientSettings[Paths.UserDisplayName].SetValue(clientConfig[Paths.UserDisplayName].ValueStr + " Clone");
            clientConfig.Parent.AddChild(clientSettings);

            var serverConfig =
                SearchConfigForID( Paths.ClientConfigurations, cloneID );
            if ( serverConfig == null )
                throw new Exception( $"Configuration with ID: {cloneID} not found!" );
            var serverSettings = serverConfig.Copy( new MetaSetting(), false );
            serverSettings[Paths.IdOfConfiguration].SetValue( newID );
            serverSettings[Paths.UserDisplayName].SetValue(clientConfig[Paths.UserDisplayName].ValueStr+" Clone");
            serverConfig.Parent.AddChild( serverSettings );
            return newID;
        }

        public void Load()
        {
            // The license's effective mode selects which stored layout is loaded.
            ILicense license = _currentLicenseGetter();
            
            //get traits and settings from the Hub
            LayoutInfo layout = _storage.GetClientLayout(license.EffectiveMode);
            TraitTree = global::Newtonsoft.Json.JsonConvert.DeserializeObject<TraitTree>( layout.Traits );

            // Must be loaded before PrepareClientConfigurations and MergeSettings, which both read
            // and change it.
            _clientSettings = _storage.GetClientSettings();
            //get Server side settings
            
            MetaSettings serverSettings = null;

            IMetaStuff serverStuff = _pingServer.GetSettingMetaUI("global");

            // Server settings are used only when the ping server returns traits and settings;
            // otherwise the page is built from client settings alone.
            if ( serverStuff != null
                 && serverStuff.Traits != null )
            {
                if ( serverStuff.Settings != null )
                {
                    serverSettings = MetaSettings.Deserialize( serverStuff.Settings );
                    // Init runs before the tree is passed on, so the configuration lookups in
                    // PrepareClientConfigurations work on an initialized tree.
                    serverSettings.Init();
                    var serversideTraits = Newtonsoft.Json.JsonConvert.DeserializeObject<TraitTree>( serverStuff.Traits );

                    MergeLayouts( serversideTraits );
                    PrepareClientConfigurations( serverSettings );
                }
            }
            //serversettings may be null
            //but clientsettings must be created
            MergeSettings( serverSettings );
        }

        /// <summary>
        /// Returns an empty string when no configuration is selected or it has no ping service
        /// node, so callers never receive null from the missing-node cases.
        /// </summary>
        public string GetPingType()
        {
            if ( _currentConfigMeta != null )
            {
                var pingService = _currentConfigMeta[Paths.PingService];
                if ( pingService != null )
                {
                    return pingService[Paths.ActivePingservices].ValueStr;
                }
            }
            return "";
        }

        public void SetInitialPingType()
        {
            var pingService = _currentConfigMeta[Paths.PingService];
            var pingType = pingService[Paths.ActivePingservices];
            
            // If the current ping service settings already hold children, they are kept by passing
            // reset as false; an empty or missing child list lets SetPingType rebuild them.
            var msetting = pingService[Paths.CurrentPingserviceSettings];
            if ( !string.IsNullOrEmpty( pingType.ValueStr ) )
            {
                var shouldReset = msetting.Children == null
                                  || msetting.Children.Count == 0;

                SetPingType( pingType.ValueStr, shouldReset );
            }
        }

        public void SetPingType( string pingTypeName, bool reset = true )
        {
            // An unknown ping type yields no metadata, and the method returns without changing the
            // tree, template or raising the event.
            var stuff = _pingServer.GetPacketTypeMeta(pingTypeName);
            if ( stuff == null )
                return;

            var traits = Newtonsoft.Json.JsonConvert.DeserializeObject<TraitTree>(stuff.Traits);

            // The ping type's traits are merged into the layout so its settings can be displayed.
            MergeLayouts( traits );

            MetaSettings settings = new MetaSettings();

            settings = MetaSettings.Deserialize(stuff.Settings);
            // Renaming the root lets it be attached under PingService as the current ping service
            // settings node.
            settings.Root.Name = Paths.CurrentPingserviceSettings;
            _currentConfigMeta[Paths.PingService].AddWithChildren( settings.Root, reset);
            this.PingTypeTemplate = stuff.Template;
            this.PingTypeChanged?.Invoke( pingTypeName );
        }

        public void Save()
        {
            // Copies the client section of the edited tree back into the client settings object
            // before the configurations are synchronized.
            Settings[Paths.ClientSection].Save( _clientSettings );

            // Restores configurations hidden by PrepareClientConfigurations so storage keeps them.
            _clientSettings.Configurations.AddRange( _hiddenClientConfigs );

            //synchronize the Configurations from Frontend and Serverside
            var pingSrvConfigs = this.Settings.GetSetting( Paths.PingserverConfigurations );
            // Nothing is written to storage or the ping server when the merged tree has no server
            // configuration list, for example after a Load that got no server settings.
            if ( pingSrvConfigs != null )
            {
                var clientConigs = this.Settings[Paths.ClientConfigurations];
                if ( clientConigs != null )
                {
                    if ( clientConigs.Children != null )
                    {
                        for ( var i = 0
                              ; i < clientConigs.Children.Count
                              ; i++ )
                        {
                            var config = clientConigs.Children[i];

                            // Configurations are paired by ID; a tree entry with no matching
                            // client configuration is left unchanged.
                            var matchingClientConfig
                                = _clientSettings.Configurations
                                    .FirstOrDefault(c => c.ID == config[Paths.IdOfConfiguration].ValueStr);

                            if ( matchingClientConfig != null )
                            {
                                // An empty client name does not overwrite the display name in the
                                // tree.
                                if ( !string.IsNullOrEmpty( matchingClientConfig.Name ) )
                                {
                                    config[Paths.UserDisplayName].SetValue( matchingClientConfig.Name );
                                }
                                config[Paths.SharedConfig].Save( matchingClientConfig.Shared );
                            }
                        }
                    }
                } //endof iterate through clientConfigs

                _storage.SaveClientSettings( _clientSettings );

                // The ping server rebuilds a whole ServerSettings from the tree it gets, so it is
                // sent the server section that holds the configuration list.
                var serverConfigs = new MetaSettings();
                serverConfigs.Root = pingSrvConfigs.Parent;
                _pingServer.SaveMetaSettings( serverConfigs );
            }
        }

        public void ReloadPage()
        {
            // Subscribers decide how the page is rebuilt; with none attached this does nothing.
            OnReloadPageNeeded?.Invoke();
        }
    }
}
