/*
 * Wraps calls to the hub clients held by EnableDirectory, either returning their result strings or
 * raising them as exceptions, and checks or restarts client connections. Most methods read the
 * shared EnableDirectory and its MagnetoClient or SentinelClient on each call rather than caching
 * them. LineQueue builds on GetAutoSentinelConfigLink. SymbolSite handles a stream connection
 * result and reports changes through the SentinelConnectionChanged and HideSymbol events.
 */
using Seldevel.Model;
using System;
using System.Linq;
using System.Threading.Tasks;
using MagHubShared.SessionData;
using MagHubShared.Data_Transfer_Objects;
using Seldevel;
using Seldevel.Controller;
using System.Runtime.Remoting;
using Remoting;
using MessagePack;
using System.Runtime.CompilerServices;

namespace CoreLib
{
    public partial class NetworkEventArgs : RemotableService, Seldevel.Controller.IPingServer, IDisposable
    {
        #region Async Methods

        #region CoreLib

        /// <summary>
        /// Keeps only the text after the last '/', so "a/b/c.cfg" gives "c.cfg", which is then
        /// appended to a fixed prefix. A link with no '/' is used whole. Exceptions from the link
        /// call pass through.
        /// </summary>
        public async Task<string> LineQueue()
        {
            string fileName = (await GetAutoSentinelConfigLink()).Split('/').Last();
            return "<config-file-prefix>" + fileName;
        }

        /// <summary>
        /// The client returns a success flag and a result string. On failure that string becomes
        /// the exception message, so callers get either the link or an exception.
        /// </summary>
        public async Task<string> GetAutoSentinelConfigLink()
        {
            var configLink = await EnableDirectory?.MagnetoClient?.GetAutoSentinelConfigLink();
            if (!configLink.success)
                throw new Exception(configLink.result);
            return configLink.result;
        }

        /// <summary>
        /// Follows the same success-or-throw pattern, passing the position through unchanged.
        /// </summary>
        public async Task<string> IconSet(string uri_uriPosition)
        {
            var configLink = await EnableDirectory?.MagnetoClient?.GetSentinelConfigLink(uri_uriPosition);
            if (!configLink.success)
                throw new Exception(configLink.result);
            return configLink.result;
        }

        /// <summary>
        /// Uses the same success-or-throw pattern, with the result string returned on success.
        /// </summary>
        public async Task<string> StoreQueue(string hubMessagingPath)
        {
            var sendResult = await EnableDirectory?.MagnetoClient?.SendSentinelAutoConfigLink(hubMessagingPath);
            if (!sendResult.success)
                throw new Exception(sendResult.result);
            return sendResult.result;
        }

        /// <summary>
        /// Checks the directory and then its client, each with its own message. The result string
        /// is returned without checking a success flag.
        /// </summary>
        public async Task<string> XmlFileSet(string brandName, string uriPosition)
        {
            if (EnableDirectory == null)
                throw new Exception("Connection to the MagHub database server can no longer be made.");
            if (EnableDirectory.MagnetoClient == null)
                throw new Exception("Connection to the MagHub server can no longer be made.");
            var magicLink = await EnableDirectory.MagnetoClient.SendMagicLink(brandName, uriPosition);
            return magicLink.result;
        }

        /// <summary>
        /// With no client, the clients are rebuilt with connections started and the client is read
        /// again. The fixed one-second delay gives a started maintainer time before IsConnected is
        /// read, so the result is "OK" or the last error message followed by a period.
        /// </summary>
        public async Task<string> TemplateContext()
        {
            MagHubClient.MagnetoClient magnetoClient;
            if ((magnetoClient = EnableDirectory?.MagnetoClient) == null)
            {
                EnableDirectory.UpdateMagHubClients(startConnections: true);
                magnetoClient = EnableDirectory?.MagnetoClient;
            }
            if (!magnetoClient.IsConnected)
                magnetoClient.StartConnectionMaintainer();
            await Task.Delay(1000);
            return (magnetoClient.IsConnected) ? "OK" :
                $"{magnetoClient.LastConnectionErrorMessage}.";
        }

        /// <summary>
        /// Mirrors TemplateContext for the sentinel client instead of the Magneto client.
        /// </summary>
        public async Task<string> ProcessContext()
        {
            MagHubClient.SentinelClient sentinelClient;
            if ((sentinelClient = EnableDirectory?.SentinelClient) == null)
            {
                EnableDirectory.UpdateMagHubClients(startConnections: true);
                sentinelClient = EnableDirectory?.SentinelClient;
            }
            if (!sentinelClient.IsConnected)
                sentinelClient.StartConnectionMaintainer();
            await Task.Delay(1000);
            return (sentinelClient.IsConnected) ? "OK" :
                $"{sentinelClient.LastConnectionErrorMessage}.";
        }

        /// <summary>
        /// Uses the same two null checks as XmlFileSet, then deletes by ID and returns nothing.
        /// </summary>
        public async Task MenuTable(string sentinelID)
        {
            if (EnableDirectory == null)
                throw new Exception("Connection to the MagHub database server can no longer be made.");
            if (EnableDirectory.MagnetoClient == null)
                throw new Exception("Connection to the MagHub server can no longer be made.");
            await EnableDirectory.MagnetoClient.DeleteSentinel(sentinelID);
        }

        /// <summary>
        /// Unpacks the returned tuple into a single object, converting the info part through
        /// ClientSentinelInfo.FromSentinelInfo.
        /// </summary>
        public async Task<SentinelInfoWithSessionCounts> WindowDictionary(long deploymentSentinelID)
        {
            if (EnableDirectory == null)
                throw new Exception("Connection to the MagHub database server can no longer be made.");
            if (EnableDirectory.MagnetoClient == null)
                throw new Exception("Connection to the MagHub server can no longer be made.");

            var (AllSessions, AssociatedSessions, SentinelInfo) = await EnableDirectory.MagnetoClient.GetSentinelInfo(deploymentSentinelID);
            return new SentinelInfoWithSessionCounts
            {
                AllSessions = AllSessions,
                AssociatedSessions = AssociatedSessions,
                Info = ClientSentinelInfo.FromSentinelInfo(SentinelInfo)
            };
        }

        #endregion

        #region MainClass

        /// <summary>
        /// This is async void, so the try block is the only place its exceptions are caught. Any
        /// failure is sent to HideSymbol and never reaches the caller.
        /// </summary>
        private async void SymbolSite(MagHubShared.StreamConnectionResult magHubResult, MagHubClient.SentinelClient SentinelClient)
        {
            // The two result checks are independent. After whichever one matches, the
            // connection-changed event fires with Connected false, unless something has thrown.
            try
            {
                if (magHubResult == MagHubShared.StreamConnectionResult.AgentConfigRequired)  //50: Agent config
                {
                    // Requests a fresh agent config link using the protocol URL from the server
                    // settings, then applies it through UseMagHubConfigUrl with false.
                    var cfgProtocol = await EnableDirectory.GetNewAgentConfigLink(SettingStorage.GetServerSettings().CloudServerSettings.SentinelConfigProtocolUrl);
                    UseMagHubConfigUrl(cfgProtocol, false);
                }
                if (magHubResult == MagHubShared.StreamConnectionResult.ThirdPartyConflict) //70: Third party conflict. Pull from hub.
                {
                    // Errors from Close are swallowed so that SelectView still runs with the same
                    // sentinel's unique ID.
                    try { SentinelClient.Close(); }
                    catch { }
                    SelectView(SentinelClient.SentinelUniqueID);  //this should automatically connect.
                }
                SentinelConnectionChanged?.Invoke(new SentinelConnectionChangedArgs { Connected = false });
            }
            catch (Exception ex)
            {
                // With no handler attached, the exception is simply dropped.
                HideSymbol?.Invoke(ex);
            }
        }

        #endregion

        #endregion
    }
}
