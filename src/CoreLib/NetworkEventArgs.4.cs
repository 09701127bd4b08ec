/*
 * Part of a service class whose members handle CloudConnect and Magneto work: removing and
 * matching collectors, passing exceptions and Magneto connection changes on to events, and
 * draining a queue of previews on a worker loop. Its public methods check the license before
 * acting. They store the enablement value in server settings, send a create-session request
 * through the Magneto client and build a collector from the reply, and export a collector's data
 * to a byte array. Several of them save settings first and then call the shared _eventSubscriber
 * client, and they report a new enablement state through _actionService.
 */
#pragma warning disable 1591
#pragma warning disable 0067
#pragma warning disable 1998

using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Specialized;
using System.Reactive.Linq;
using System.Linq;
using MagHubShared.Messaging.Messages.SentinelMessages;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using Seldevel.Model;
using Remoting;
using Seldevel.Settings;
using Seldevel.Controller;
using MagHubShared;
using Seldevel.Licensing;
using Seldevel.Persistence;

namespace CoreLib
{
    /// <summary>
    /// Contains implementations of the controller interfaces
    /// </summary>
    public partial class NetworkEventArgs : RemotableService, IPingServer, IDisposable
    {
        #region Methods

        /// <summary>
        /// Removes the collector stored under its CollectorID and discards the removed value;
        /// TryRemove leaves the collection unchanged when the key is absent.
        /// </summary>
        private void FormatCondition(ViewInvoker captionInstance)
        {
            ViewInvoker insertToolbar;
            Collectors.TryRemove(captionInstance.CollectorID, out insertToolbar);
        }

        /// <summary>
        /// Gets two timestamps for the session from snippet.UnregisterDrive, and only the second is
        /// handed to PrintAddin to build the result.
        /// </summary>
        private ICloudConnectSessionInfo ListQueue(ViewInvoker captionInstance)
        {
            DateTime LicenseLoader;
            DateTime productOutline;
            snippet.UnregisterDrive(out LicenseLoader, out productOutline, captionInstance.SessionID);
            return captionInstance.PrintAddin(productOutline);
        }

        /// <summary>
        /// Returns true when no collector whose axq equals CaptureActivity.QueueIndex has a
        /// SessionID, or failing that a CollectorID, that parses as a Guid matching the snapshot's
        /// SessionID; because the match compares Guid.ToString() output, a SessionID written in
        /// upper case or without hyphens never matches.
        /// </summary>
        private bool UncheckComponent(ISessionSnapshot captionInstance)
        {
            return !Collectors.Values.Any(collector => collector.axq == CaptureActivity.QueueIndex && (Guid.TryParse(collector.SessionID, out var result) && result.ToString() == captionInstance.SessionID || Guid.TryParse(collector.CollectorID, out result) && result.ToString() == captionInstance.SessionID));
        }

        private bool ExitBitmap(Seldevel.Persistence.ISquad captionInstance)
        {
            // When _pluginManager is null the comparison is against null, so this returns false for any squad
            // whose Guid is non-null.
            return captionInstance.Guid == _pluginManager?.Guid;
        }

        /// <summary>
        /// Passes the exception to HideSymbol subscribers; with no subscribers the null-conditional
        /// call does nothing.
        /// </summary>
        private void ExtractToolbox(Exception captionInstance)
        {
            HideSymbol?.Invoke(captionInstance);
        }

        /// <summary>
        /// Passes the exception to Join subscribers, or does nothing when there are none.
        /// </summary>
        private void ShowRegistry(Exception captionInstance)
        {
            Join?.Invoke(captionInstance);
        }

        private void RemoveCondition(IMagnetoClientConnectionChangedArgs captionInstance)
        {
            MagnetoClientConnectionChanged?.Invoke(captionInstance);
        }

        private void AttachMemory()
        {
            MagnetoClientChanged?.Invoke();
        }

        /// <summary>
        /// Reports an established Magneto connection as Connected = true.
        /// </summary>
        private void ClearPath()
        {
            MagnetoConnectionChanged?.Invoke(new MagnetoConnectionChangedArgs { Connected = true });
        }

        /// <summary>
        /// Reports a lost Magneto connection as Connected = false; the StreamConnectionResult
        /// argument is not read.
        /// </summary>
        private void DeployMenuItem(StreamConnectionResult captionInstance)
        {
            MagnetoConnectionChanged?.Invoke(new MagnetoConnectionChangedArgs { Connected = false });
        }

        /// <summary>
        /// Endless worker loop: it blocks on _currentDrive until signalled, then takes previews
        /// from the front of _currentPreviews one at a time until the list is empty and waits
        /// again. It never returns, so it occupies the thread that calls it.
        /// </summary>
        private void ShowMemory()
        {
            ViewInvoker latest;
            while (true)
            {
                _currentDrive.WaitOne();
                while (true)
                {
                    lock (_currentPreviews)
                    {
                        // Leaving the inner loop returns to the wait, so queued work is picked up
                        // only after the next signal.
                        if (_currentPreviews.Count == 0)
                        {
                            break;
                        }
                        latest = _currentPreviews[0];
                        _currentPreviews.RemoveAt(0);
                    }
                    // Processing happens outside the lock so producers can keep adding previews
                    // meanwhile; null entries are skipped.
                    latest?.ProcessSampleSetAggregation(TemplateOptions.captionInstance);
                }
            }
        }
        #endregion

        /// <summary>
        /// Refuses active trials and Free mode before changing anything. It then saves EmailAddress
        /// into the settings, awaits license-based enablement, and reports the new beta state. If
        /// enablement throws, the saved setting stays in place and _actionService is not called.
        /// </summary>
        public async Task ActivateMagneto(string EmailAddress)
        {
            var license = GetCurrentLicense();
            if (license.ActiveTrial)
            {
                throw new CloudConnectLicenseException("Cannot use your account while on a trial, you can sign up on the welcome page for CloudConnect to upgrade to a full license.");
            }

            if (EffectiveMode() == LicenseStatusMode.Free)
            {
                throw new CloudConnectLicenseException("Your trial or license has expired! Please activate a license to use CloudConnect features.");
            }

            //Put it in our settings file at least temporarily until we get an enablement response back
            var settings = SettingStorage.GetServerSettings();
            settings.CloudServerSettings.BetaEnablementProtocolUrl = EmailAddress;
            SettingStorage.SaveServerSettings(settings);

            //Otherwise attempt an automated enablement from the license server
            await EnableMagnetoFromLicense(VectorContext.NavigateCondition(StubToken.NavigateCondition(155325), license.Username));

            _actionService?.Invoke(IsCloudConnectBetaEnabled());
        }

        /// <summary>
        /// Requires CloudConnect on the license and a configured Magneto client before any message
        /// is built.
        /// </summary>
        public async Task<string> CreateNewTraceOnSentinel(string AdapterDescription, string profileEntity, TimeSpan TraceInterval, long SentinelID, bool WaitForFirstTrace)
        {
            if (!GetCurrentLicense().IsCloudConnectEnabled())
            {
                throw new Exception("CloudConnect must be enabled to use this feature.");
            }
            if (_eventSubscriber.MagnetoClient == null)
            {
                throw new Exception("MagHub settings have not been provided.");
            }
            // The fresh request ID lets the reply for this call be told apart from other replies
            // for the same sentinel.
            var RequestUniqueID = Guid.NewGuid().ToString();
            // A zero TimeSpan is treated as not given and replaced with the default interval
            // before the one-second minimum is checked, so an interval of 500 ms is rejected.
            if (TraceInterval == default(TimeSpan))
            {
                TraceInterval = GetDefaultTraceInterval();
            }
            if (TraceInterval < TimeSpan.FromSeconds(1.0))
            {
                throw new CloudConnectException("TraceInterval must be at least 1 second.");
            }
            CreateNewSessionResultMessage result;
            try
            {
                // The whole request, including the wait for the reply, is cancelled after 10
                // seconds, and that cancellation surfaces as the TimeoutException below.
                var token = new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token;
                ServerConfiguration serverConfiguration = SettingStorage.GetServerConfiguration(profileEntity);
                // TraceInterval is rounded up to whole milliseconds, e.g. 1500.4 ms is sent as
                // 1501.
                var Android = new CreateNewSessionMessage
                {
                    SentinelID = SentinelID,
                    RequestUniqueID = RequestUniqueID,
                    MagnetoUniqueID = _eventSubscriber.MagnetoClient.MagnetoUniqueID,
                    ConfigID = profileEntity,
                    ConfigJson = serverConfiguration.Serialize(),
                    GenericPacketType = DomainConverter.NavigateCondition(BitmapProvider.PacketGenerators, serverConfiguration.Engine.PingTypeID),
                    TargetDescription = AdapterDescription,
                    TraceInterval = (uint)Math.Ceiling(TraceInterval.TotalMilliseconds)
                };
                result = await _eventSubscriber.MagnetoClient.SendMessageWithExpectedResponse<CreateNewSessionResultMessage>(token, Android, response => response.SentinelID == SentinelID && response.RequestUniqueID == RequestUniqueID);
            }
            catch (OperationCanceledException)
            {
                throw new TimeoutException("Operation timed out. Please verify the specified profile exists.");
            }
            // A reply that arrives but reports failure is thrown as an Exception carrying its
            // ErrorMessage.
            if (!result.Successful)
            {
                throw new Exception(VectorContext.NavigateCondition(StubToken.NavigateCondition(155710), result.ErrorMessage));
            }
            // Builds the local collector from the reply; IPAddress.Parse throws if TargetIPAddress
            // is not a valid address.
            ViewInvoker collector = RemoveGroup(AdapterDescription, IPAddress.Parse(result.TargetIPAddress), result.TargetHostname, profileEntity, TraceInterval, result.SessionUniqueID.Replace(StubToken.NavigateCondition(91595), ""), result.SessionID, CollectorMode.Magneto, _eventSubscriber.MagnetoClient.MagnetoUniqueID, result.SentinelUniqueID, SentinelID, true);
            if (WaitForFirstTrace)
            {
                // The event observable never completes on its own, so this await continues only
                // when the collector raises its first TraceCompleteEvent, and no timeout applies
                // here.
                await Observable.FromEvent<GroupScope, ITraceEventArgs>(handler => collector.TraceCompleteEvent += handler, handler => collector.TraceCompleteEvent -= handler).FirstOrDefaultAsync();
            }
            return collector.CollectorID;
        }

        /// <summary>
        /// For use when signing up through CloudConnect and attempting to automatically enable Magneto access.
        /// </summary>
        public async Task EnableCloudConnectFromLicense(string EmailAddress)
        {
            // The value is saved before it is parsed, so it stays in the settings even when
            // validation below throws.
            var settings = SettingStorage.GetServerSettings();
            settings.CloudServerSettings.BetaEnablementProtocolUrl = EmailAddress;
            SettingStorage.SaveServerSettings(settings);

            NameValueCollection query = EmulatorStream.NavigateCondition(EmailAddress);
            // The parsed query must hold the required key, which is later passed to
            // ActivateMagneto.
            if (!query.AllKeys.Contains(StubToken.NavigateCondition(154810)))
            {
                throw new Exception(StubToken.NavigateCondition(154835));
            }

            string email;
            if (query.AllKeys.Contains(StubToken.NavigateCondition(885)))
            {
                email = query[StubToken.NavigateCondition(885)];
            }
            else
            {
                // Falls back to the license username, then to _resources.NavigateCondition when there is
                // no license or username.
                email = GetCurrentLicense()?.Username ?? _resources.NavigateCondition;
            }

            // The beta state is reported only when activation returns true.
            if (await _eventSubscriber.ActivateMagneto(query[StubToken.NavigateCondition(154810)], email, _resources.AllocateSolution))
            {
                _actionService?.Invoke(IsCloudConnectBetaEnabled());
            }
        }

        public async Task<byte[]> SavePP2(string CollectorID, DateTime Start, DateTime End, int MaxCount, ILicense License)
        {
            // The AllocateSolution value is passed to the export in free mode only; other licenses
            // pass an empty string.
            string allocateSolution = _resources.AllocateSolution;
            // The value from _resources.AllocateSolution is passed to the export only in free mode; other
            // licenses pass an empty string.
            if (!License.IsFreeMode())
            {
                allocateSolution = string.Empty;
            }
            // Form.captionInstance is the range when Start is default; once Start is given, End is
            // used as passed, even if it is default.
            ContextHelper range = Form.captionInstance;
            if (Start != default(DateTime))
            {
                range = new ContextHelper
                {
                    Start = Start.Ticks,
                    End = End.Ticks
                };
            }
            // The collector is looked up before the try, so a failed lookup skips the cleanup in
            // finally.
            ViewInvoker collector = AttachConnection(CollectorID);
            try
            {
                // -1 or anything above StreamSegmentsTask is clamped to StreamSegmentsTask.
                if (MaxCount == -1 || MaxCount > StreamSegmentsTask)
                {
                    MaxCount = StreamSegmentsTask;
                }
                using (var stream = new System.IO.MemoryStream())
                {
                    // The export runs on the thread pool and writes into the memory stream, and
                    // ToArray then returns everything written.
                    await Task.Run(() => StubConverter.NavigateCondition(collector, stream, allocateSolution, _resources.PP2Platform, _resources.AboutInfo.Platform, _resources.AboutInfo.AllocateSolution, MaxCount, range));
                    return stream.ToArray();
                }
            }
            finally
            {
                // Whether or not the export succeeds, the collector's axt collection is cleared
                // under its own lock and the collector is passed to UpdateOutline.
                lock (collector.axt)
                {
                    collector.axt.Clear();
                }
                _messageAndUpdateManager.UpdateOutline(collector);
            }
        }
    }
}
