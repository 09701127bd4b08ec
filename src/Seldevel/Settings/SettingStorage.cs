/*
 * Keeps client and server settings in memory, loading them from two JSON files in a settings
 * directory at construction and writing a whole object back on each save. Server settings feed
 * MetaUI trait trees and meta settings for the UI, with resource text supplied by a delegate. When
 * the last effective license mode is Free, saving server settings only merges a few fields into
 * the file on disk. A third file holds MagHub client settings behind a lock and a cache, and the
 * DialogResolver members at the end forward to the public methods.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Utils;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Licensing;

namespace Seldevel.Settings
{   
    public class SettingStorage : CoreLib.DialogResolver
    {
    
        private ClientSettings _clientSettings;
        private ServerSettings _serverSettings;
        public const string ENABLE_CLOUDCONNECT_BETA = "pingplotter://cloudconnect/activate";
        /// <summary>
        /// Decides how SaveServerSettings writes; it starts as Unknown and, within this class, is
        /// switched to Free only by EnsureDefaultSettingsCreated.
        /// </summary>
        public Func<LicenseStatusMode> GetLastEffectiveMode = () => LicenseStatusMode.Unknown;
        public const string CLIENT_SETTINGS_FILE = "client_settings.json";
        public const string SERVER_SETTINGS_FILE = "server_settings.json";

        public const bool BetaBuild = false;

        /// <summary>
        /// Raised with each server configuration this class creates, before it is added to settings
        /// or returned, so handlers can fill it in.
        /// </summary>
        public event Action<ServerConfiguration> ServerConfigurationCreated;        

        public static DateTime BetaEndTime = DateTime.Now;

        public static bool BetaExpired => false;

       

        public string SettingsFileClientPath => Path.Combine(_settingsDirectory, CLIENT_SETTINGS_FILE);

        public string SettingsFileServerPath => Path.Combine(_settingsDirectory, SERVER_SETTINGS_FILE);

        /// <summary>
        /// Makes sure a default configuration exists and sits first in the list. A missing
        /// DefaultConfigID gets a new GUID. The matching configuration is moved to index 0, or a
        /// new one named Default config is created there, and either change is saved at once; a
        /// default already at index 0 causes no write.
        /// </summary>
        public void EnsureDefaultSettingsCreated(LicenseStatusMode effectiveMode)
        {
            if (String.IsNullOrEmpty(_serverSettings.DefaultConfigID))
            {
                _serverSettings.DefaultConfigID = Guid.NewGuid().ToString();
            }

            var defaultServerConfig = _serverSettings.Configurations.FirstOrDefault(c => c.ID == _serverSettings.DefaultConfigID);

            if (defaultServerConfig != null)
            {
                if (_serverSettings.Configurations.IndexOf(defaultServerConfig) != 0)
                {
                    _serverSettings.Configurations.Remove(defaultServerConfig);
                    _serverSettings.Configurations.Insert(0, defaultServerConfig);
                    SaveServerSettings(_serverSettings);
                }
            }
            else
            {
                defaultServerConfig = new ServerConfiguration() { Name = "Default config", ID = _serverSettings.DefaultConfigID };
                ServerConfigurationCreated?.Invoke(defaultServerConfig);
                _serverSettings.Configurations.Insert(0, defaultServerConfig);
                SaveServerSettings(_serverSettings);
            }

            // In Free mode the in-memory settings are rebuilt from a fresh ServerSettings carrying
            // only the squad GUIDs, default ID, cloud and update settings, plus a copy of the
            // default configuration's Shared, ID and Name. The mode is set first so that later
            // saves take the merging path, and this rebuilt object is not written here.
            if (effectiveMode == LicenseStatusMode.Free)
            {
                GetLastEffectiveMode = () => LicenseStatusMode.Free;
                var previousSettings = _serverSettings;
                _serverSettings = new ServerSettings() { LastSquadGuid = previousSettings.LastSquadGuid, DefaultConfigID = previousSettings.DefaultConfigID, CloudServerSettings = previousSettings.CloudServerSettings, SentinelSquadGuid = previousSettings.SentinelSquadGuid, UpdateSettings = previousSettings.UpdateSettings };
                var newConfig = new ServerConfiguration() { Shared = defaultServerConfig.Shared, ID = defaultServerConfig.ID, Name = defaultServerConfig.Name };
                ServerConfigurationCreated?.Invoke(newConfig);
                _serverSettings.Configurations.Add(newConfig);
            }
        }

        public ServerConfiguration CreateServerConfiguration()
        {
            // The new configuration gets a fresh GUID as its ID and is not added to the server
            // settings here, so the caller has to add and save it.
            var newConfiguration = new ServerConfiguration() { Name = "New configuration", ID = Guid.NewGuid().ToString() };
            ServerConfigurationCreated?.Invoke(newConfiguration);
            return newConfiguration;
        }

        public ClientConfiguration GetDefaultClientConfiguration()
        {
            return _clientSettings.GetDefaultConfiguration();
        }

        public ClientConfiguration GetClientConfiguration(string configID)
        {
            return _clientSettings.GetConfiguration(configID);
        }

        /// <summary>
        /// Loads the trait tree for a reference name and appends the matching template text, when
        /// non-empty, to its Javascripts list. Each path is the location, a slash, the name and the
        /// extension; true is passed for the reference file and false for the template.
        /// </summary>
        private MetaUI.TraitTree FetchReference(string reference)
        {
            var template = GetResourceFile(MetaUI.ReferenceHelper.TEMPLATES_LOCATION + "/" + reference + MetaUI.ReferenceHelper.TEMPLATES_EXTENSION, false);
            var traits = MetaUI.ReferenceHelper.LoadTree(GetResourceFile(MetaUI.ReferenceHelper.REFERENCES_LOCATION + "/" + reference + MetaUI.ReferenceHelper.REFERENCES_EXTENSION, true));
            
            //merge with js list
            if (!string.IsNullOrEmpty(template))
            {                
                traits.Javascripts.Add(template);
            }
            return traits;
        }

        /// <summary>
        /// Returns the client file's text, a blank line, then the server file's text, or null if
        /// either file cannot be read.
        /// </summary>
        public string GetPersistedSettingsDump()
        {
            try
            {
                var clientSettings = File.ReadAllText(SettingsFileClientPath);
                var serverSettings = File.ReadAllText(SettingsFileServerPath);
                return $"{clientSettings}\n\n{serverSettings}";
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void Reload()
        {
            LoadFromDisk();
        }

        public void SaveClientSettings(ClientSettings settings) {
            _clientSettings = settings;
            SaveSettings(SettingsFileClientPath, settings);
        }

        /// <summary>
        /// Outside Free mode the given object becomes current and is written whole. In Free mode
        /// the file on disk is reloaded, and when both it and the given settings have a
        /// configuration, only the first configuration's Shared value and the cloud, Sentinel squad
        /// and update settings are copied over before writing. The in-memory settings are left
        /// unchanged. If either side has no configurations, the loaded object is written back
        /// without changes, or as fresh defaults when the file was missing or unreadable.
        /// </summary>
        public void SaveServerSettings(ServerSettings settings)
        {
            if (GetLastEffectiveMode() != LicenseStatusMode.Free)
            {
                _serverSettings = settings;
                SaveSettings(SettingsFileServerPath, settings);
                return;
            }            

            var existing = LoadSettings<ServerSettings>(SettingsFileServerPath);
            if (existing.Configurations.Count > 0)
            {
                if (settings.Configurations.Count > 0)
                {
                    existing.Configurations[0].Shared = settings.Configurations[0].Shared;
                    existing.CloudServerSettings = settings.CloudServerSettings;
                    existing.SentinelSquadGuid = settings.SentinelSquadGuid;
                    existing.UpdateSettings = settings.UpdateSettings;
                }               
            }                       
            SaveSettings(SettingsFileServerPath, existing);
        }

        public ClientSettings GetClientSettings()
        {            
            return _clientSettings;
        }

        /// <summary>
        /// Looks up by configID, or by DefaultConfigID when configID is null. A null or empty
        /// configID that matches nothing falls back to the first configuration, or null for an
        /// empty list. A non-empty ID that matches nothing retries through the default ID, so
        /// asking for an unknown x returns the default configuration or else the first one.
        /// </summary>
        public ServerConfiguration GetServerConfiguration(string configID = null)
        {
            var config = _serverSettings.Configurations.FirstOrDefault(c => c.ID == (configID ?? _serverSettings.DefaultConfigID));
            if (config == null)
            {
                if (string.IsNullOrEmpty(configID))
                {
                    config = _serverSettings.Configurations.FirstOrDefault();
                }
                else
                {
                    return GetServerConfiguration();
                }
            }
            return config;
        }

        public ServerSettings GetServerSettings() {
            return _serverSettings;
        }

        /// <summary>
        /// Builds the client setup layout from the clientSetup reference, then clears Javascripts
        /// so the serialized traits carry no scripts, including the template FetchReference
        /// appended; Template is not assigned.
        /// </summary>
        public LayoutInfo GetClientLayout(LicenseStatusMode mode)
        {
            var layout = new LayoutInfo();
            var reference = "clientSetup";
            var traits = FetchReference(reference);
            traits.Javascripts.Clear();            
            layout.Traits = traits.Serialize();           
            return layout;
        }

        /// <summary>
        /// Loads the reference tree named by metaUIType, passes it through
        /// ReferenceHelper.MergeReferences, and returns only the serialized traits; no template is
        /// assigned.
        /// </summary>
        public LayoutInfo GetServerLayout(string metaUIType)
        {
            var layout = new LayoutInfo();
            var traits = MetaUI.ReferenceHelper.LoadTree(GetResourceFile(MetaUI.ReferenceHelper.REFERENCES_LOCATION + "/" + metaUIType + MetaUI.ReferenceHelper.REFERENCES_EXTENSION, true));            
            MetaUI.ReferenceHelper.MergeReferences(traits);
            layout.Traits = traits.Serialize();
            return layout;
        }

        private string GetServerMetaSettings()
        {
            var settings = new MetaUI.MetaSettings();

            settings.Load(_serverSettings);
            return settings.Serialize(false);
        }

        /// <summary>
        /// With a non-empty type, the layout's traits are parsed and written back without
        /// indentation; with a null or empty type only Settings is filled. Settings is always built
        /// from the current server settings through MetaSettings.
        /// </summary>
        public IMetaStuff GetServerMetaStuff(string metaUIType)
        {
            LayoutInfo layout = null;
            if (!String.IsNullOrEmpty(metaUIType))
            {                              
                layout = GetServerLayout(metaUIType);
                var traitTree = JsonConvert.DeserializeObject<MetaUI.TraitTree>(layout.Traits);
                layout.Traits = JsonConvert.SerializeObject(traitTree, Formatting.None);  //remove the traits beautification done by the fetcher 
            }               
            var metaStuff = new MetaStuff();
            if (layout != null)
            {                
                metaStuff.Traits = layout.Traits;                
                metaStuff.Template = layout.Template;
            }                     
            metaStuff.Settings = GetServerMetaSettings();
            return metaStuff;
        }

        /// <summary>
        /// Falls back to a new, initialized instance when the file is missing or its content fails
        /// to deserialize. The error is swallowed, so a corrupt file is overwritten with that
        /// instance by the next save of that kind.
        /// </summary>
        private T LoadSettings<T>(string fileName) where T : SettingsBase, new()
        {
            if (File.Exists(fileName))
            {
                try
                {
                    return SettingsBase.Deserialize<T>(File.ReadAllText(fileName));
                }

                catch
                {
                    // ignored
                }
            }

            var settings = new T();
            settings.Initialize();         
            return settings;
        }

        private void SaveSettings(string fileName, SettingsBase source)
        {
            File.WriteAllText(fileName, source.Serialize());
        }


        /// <summary>
        /// Configurations with a null or empty ID are dropped and blank names become Unnamed, in
        /// memory only; the files keep their old content until the next save.
        /// </summary>
        public void LoadFromDisk()
        {            
            _clientSettings = LoadSettings<ClientSettings>(SettingsFileClientPath);
            _serverSettings = LoadSettings<ServerSettings>(SettingsFileServerPath);

            _serverSettings.Configurations = _serverSettings.Configurations.Where(c => !String.IsNullOrEmpty(c.ID)).ToList(); //remove any server configurations without an ID for safety
            _serverSettings.Configurations.ForEach(c => c.Name = String.IsNullOrWhiteSpace(c.Name) ? "Unnamed" : c.Name);
            _clientSettings.Configurations = _clientSettings.Configurations.Where(c => !String.IsNullOrEmpty(c.ID)).ToList(); //remove any client configurations without an ID for safety  
            _clientSettings.Configurations.ForEach(c => c.Name = String.IsNullOrWhiteSpace(c.Name) ? "Unnamed" : c.Name);
        }              
        
        public IBaseConfiguration[] GetServerConfigurations()
        {
            return _serverSettings.Configurations.ToArray<IBaseConfiguration>();            
        }

        public string GetAlertSettings()
        {
            return $"";
        }

        public IMetaStuff GetMetaStuff(string resource)
        {
            return new MetaStuff()
            {
                Traits = GetResourceFile(MetaUI.ReferenceHelper.REFERENCES_LOCATION + "/" + resource + MetaUI.ReferenceHelper.REFERENCES_EXTENSION, true),
                Template = GetResourceFile(MetaUI.ReferenceHelper.TEMPLATES_LOCATION + "/" + resource + MetaUI.ReferenceHelper.TEMPLATES_EXTENSION, false)
            };            
        }

        private readonly string _settingsDirectory;
        private readonly ReadResourceFileDelegate GetResourceFile;

        /// <summary>
        /// Settings are loaded during construction, so the getters return data at once; the
        /// resource delegate is stored first for later layout and meta calls.
        /// </summary>
        public SettingStorage(string settingsDirectory, ReadResourceFileDelegate readResourceFile)
        {
            _settingsDirectory = settingsDirectory;
            GetResourceFile = readResourceFile;
            LoadFromDisk();
        }

        #region MagHub client settings
        /// <summary>
        /// Null until the first read; once loaded or saved, later reads return this instance
        /// without touching the file.
        /// </summary>
        private MagHubClientSettings _cachedMagHubSettings;
        private object _magHubSettingsSyncRoot = new object();
        private string MagHubSettingsFilePath => Path.Combine(_settingsDirectory, "maghub_client.json");

        /// <summary>
        /// A missing file, unreadable JSON or a null result all yield a new default instance. That
        /// instance is cached, so a file written later by other means is not seen until
        /// SaveMagHubClientSettings replaces the cache.
        /// </summary>
        public MagHubClientSettings GetMagHubClientSettings()
        {
            lock (_magHubSettingsSyncRoot)
            {
                if (_cachedMagHubSettings == null)
                {
                    try
                    {
                        if (File.Exists(MagHubSettingsFilePath))
                        {
                            _cachedMagHubSettings = JsonConvert.DeserializeObject<MagHubClientSettings>(File.ReadAllText(MagHubSettingsFilePath));
                        }
                    }
                    catch
                    { }

                    _cachedMagHubSettings = _cachedMagHubSettings ?? new MagHubClientSettings();
                }

                return _cachedMagHubSettings;
            }
        }

        /// <summary>
        /// Writes indented JSON and then caches the given object under the same lock, so a failed
        /// write throws and leaves the cache unchanged.
        /// </summary>
        public MagHubClientSettings SaveMagHubClientSettings(MagHubClientSettings settings)
        {
            lock (_magHubSettingsSyncRoot)
            {
                var serialized = JsonConvert.SerializeObject(settings, Formatting.Indented);
                File.WriteAllText(MagHubSettingsFilePath, serialized);
                _cachedMagHubSettings = settings;
            }

            return _cachedMagHubSettings;
        }
        #endregion

        /// <summary>
        /// Clears both protocol URLs and both client flags on the current server settings and saves
        /// them, reporting the outcome as a string instead of throwing; the in-memory changes stay
        /// even when the save fails.
        /// </summary>
        public string ClearMaghubClientSettings()
        {
            try
            {
                var serverSettings = _serverSettings;
                serverSettings.CloudServerSettings.MagnetoConfigProtocolUrl = String.Empty;
                serverSettings.CloudServerSettings.SentinelConfigProtocolUrl = String.Empty;
                serverSettings.CloudServerSettings.IsMagnetoClient = false;
                serverSettings.CloudServerSettings.IsSentinelClient = false;
                SaveServerSettings(serverSettings);
                return "Successful";
            }
            catch (Exception)
            {
                return "Failed";
            }
        }

        /// <summary>
        /// Parses the URL and lets CanUseMaghubUrl reject conflicts by throwing, then records the
        /// URL on the current cloud settings and saves. A Magneto link also needs
        /// IsCloudConnectBetaEnabled to be true, and a Sentinel link needs nothing more. Any other
        /// mode, PortableSentinel included, is refused here after it passes the conflict check.
        /// </summary>
        public void UseMagHubConfigUrl(string configUrl)
        {
            MagHubShared.MagHubConfigUrl url;
            if (!MagHubShared.MagHubConfigUrl.TryParse(configUrl, out url))
            {
                throw new ArgumentException("Not a supported MagHubConfigUrl: " + configUrl);
            }

            if (!CanUseMaghubUrl(url))
            {
                return;
            }

            var settings = GetServerSettings();
            var cloudSettings = settings.CloudServerSettings;
            if (url.Mode == MagHubShared.MagHubConfigMode.Magneto)
            {
                if (!cloudSettings.IsCloudConnectBetaEnabled())
                {
                   throw new CloudConnectConfigException("Cloud Connect is not enabled on your user account. Please visit https://portal.example to register and/or enable CloudConnect Beta for your MaghubUser");
                }

                cloudSettings.IsMagnetoClient = true;
                cloudSettings.MagnetoConfigProtocolUrl = configUrl;
            }
            else if (url.Mode == MagHubShared.MagHubConfigMode.Sentinel)
            {
                cloudSettings.IsSentinelClient = true;
                cloudSettings.SentinelConfigProtocolUrl = configUrl;
            }
            else
            {
                throw new CloudConnectConfigException($"MagHubConfigMode {url.Mode} is not supported");
            }

            SaveServerSettings(settings);
        }

        /// <summary>
        /// Throws instead of returning false. A Magneto client may not add a Sentinel or
        /// PortableSentinel link. A Sentinel client may not add a link whose ToString text equals
        /// its stored Sentinel URL, nor a Magneto link. Anything else returns true.
        /// </summary>
        private bool CanUseMaghubUrl(MagHubShared.MagHubConfigUrl url)
        {
            var cloudSettings = GetServerSettings().CloudServerSettings;

            if (cloudSettings.IsMagnetoClient)
            {
                if (url.Mode == MagHubShared.MagHubConfigMode.Sentinel || url.Mode == MagHubShared.MagHubConfigMode.PortableSentinel)
                {
                    throw new CloudConnectConfigException("You can not add a SentinelConfigProtocolUrl because you are already a Maghub Squad Member. Please delete your current MagnetoConfigProtocolURL to let SMC join sentinel.");
                }
            }

            if (cloudSettings.IsSentinelClient)
            {
                if ((cloudSettings.SentinelConfigProtocolUrl == url.ToString()))
                {
                    throw new CloudConnectConfigException("You already have an active policy link. If you want to change to a different agent policy, please click ‘Delete' inside your current policy window");
                }

                if (url.Mode == MagHubShared.MagHubConfigMode.Magneto)
                {
                    throw new CloudConnectConfigException("You can not add a Magneto link while Sentinel is running");
                }
            }

            return true;
        }

        /// <summary>
        /// Uses the system temp directory when no download folder is set, so callers get a path
        /// even for empty settings.
        /// </summary>
        public string GetDownloadFolder()
        {
            var updateSettings = GetServerSettings().UpdateSettings;            
            if (string.IsNullOrEmpty(updateSettings.DownloadFolder))
            {
                return Path.GetTempPath();
            }
            return updateSettings.DownloadFolder;
        }

        #region CoreLib.DialogResolver
        /// <summary>
        /// Explicit DialogResolver members that forward to the public methods. InsertToolbar and
        /// SelectGroup both apply a MagHub config URL, and BatchBuildServer discards the value
        /// SaveMagHubClientSettings returns.
        /// </summary>
        ClientSettings CoreLib.DialogResolver.NavigateCondition() => GetClientSettings();
        void CoreLib.DialogResolver.UpdateOutline(ClientSettings captionInstance) => SaveClientSettings(captionInstance);
        LayoutInfo CoreLib.DialogResolver.AllocateSolution(LicenseStatusMode captionInstance) => GetClientLayout(captionInstance);
        void CoreLib.DialogResolver.RegisterPackage(ServerSettings captionInstance) => SaveServerSettings(captionInstance);
        ServerSettings CoreLib.DialogResolver.ExtractTemplate() => GetServerSettings();
        IMetaStuff CoreLib.DialogResolver.CloneFile(string captionInstance) => GetServerMetaStuff(captionInstance);
        IMetaStuff CoreLib.DialogResolver.PrintAddin(string captionInstance) => GetMetaStuff(captionInstance);
        ServerConfiguration CoreLib.DialogResolver.RegisterTextFile(string captionInstance) => GetServerConfiguration(captionInstance);
        ServerConfiguration CoreLib.DialogResolver.CleanComponent() => GetServerConfiguration();
        IBaseConfiguration[] CoreLib.DialogResolver.CloseDialog() => GetServerConfigurations();
        string CoreLib.DialogResolver.EnableDirectory() => GetAlertSettings();
        MagHubClientSettings CoreLib.DialogResolver.IncreaseTextFile() => GetMagHubClientSettings();
        void CoreLib.DialogResolver.InsertToolbar(string captionInstance) => UseMagHubConfigUrl(captionInstance);
        void CoreLib.DialogResolver.BatchBuildServer(MagHubClientSettings captionInstance) => SaveMagHubClientSettings(captionInstance);
        void CoreLib.DialogResolver.ToggleStore() => Reload();
        void CoreLib.DialogResolver.SelectGroup(string captionInstance) => UseMagHubConfigUrl(captionInstance);
        string CoreLib.DialogResolver.Join() => GetDownloadFolder();
        #endregion
    }
}
