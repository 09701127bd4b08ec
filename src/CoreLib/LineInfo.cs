/*
 * Keeps the product's license state: the current license, a table of licenses keyed by ID, a
 * lazily loaded settings object from an ISettingsStore, and a set of UI entries. Keys are parsed
 * locally first, then checked through a throttled server request sent over the ConditionContext
 * transport. Server results from a bundle are handed to the CleanComponent event. Applying a
 * license replaces the current one, saves settings and raises LicenseApplied, which the
 * constructor relays to RemoteLicenseApplied. Events use lock-free compare-exchange loops, and
 * errors from async void paths and the Scheduler go to the recoverable-error event.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Remoting;
using Seldevel.Licensing;

namespace CoreLib
{
    public class LineInfo : RemotableService, ILicenseService
    {
        /// <summary>
        /// The license returned by GetCurrent. The constructor seeds it with a fresh DatabaseScope
        /// stamped with the machine ID, ApplyLicense replaces it, and Dispose disposes it.
        /// </summary>
        private DatabaseScope _current;
        private ISettingsStore _variableHeader;
        /// <summary>
        /// Settings object loaded lazily from _variableHeader by RegisterTextFile or CloseDialog.
        /// ReplaceStub reloads it only once it has been loaded.
        /// </summary>
        private IconService _cachedOutline;
        private Action<Exception> _onRecoverableError;
        /// <summary>
        /// Count of consecutive failed server requests. DeleteActivity resets it to 0 on success
        /// and adds 1 on each failure; RegisterPackage and PrintMemory read it.
        /// </summary>
        private int _requestRetryCount;
        /// <summary>
        /// UTC start time of the last server request, used to space requests by RequestInterval. It
        /// starts at DateTime.MinValue, so the first request is never delayed.
        /// </summary>
        private DateTime _lastAccessTime;
        private MenuItem _licenseAppliedDelegate;
        private MenuItem _remoteLicenseAppliedDelegate;
        private EditorTable _cleanupDelegate;
        // NOTE: key is licenseID
        private Dictionary<string, DatabaseScope> _assembler = new Dictionary<string, DatabaseScope>();
        /// <summary>
        /// Transport for all server traffic (DeleteActivity, GenerateStub, IncreaseReference);
        /// IncreaseTextFile can replace it.
        /// </summary>
        private ConditionContext _fileIO = new PageManager();
        private ControlSet _uiManager = new ControlSet();
        /// <summary>
        /// When false, CloneFile returns null instead of the UI set. InsertToolbar sets it.
        /// </summary>
        private bool _useSmartLicense = true;

        /// <summary>
        /// Minimum gap between server requests in DeleteActivity. With the default 7 seconds, a
        /// request made 3 seconds after the previous one first waits 4 seconds.
        /// </summary>
        public TimeSpan RequestInterval = TimeSpan.FromSeconds(7);

        /// <summary>
        /// Order matters: it subscribes to the Scheduler (already built by its property
        /// initializer), copies any stored entries into _uiManager, creates the initial license,
        /// then hooks EnablePage so every LicenseApplied is relayed to RemoteLicenseApplied.
        /// </summary>
        public LineInfo(ISettingsStore variableHeader, IServerTransport transport = null) : base(transport, StubToken.NavigateCondition(64304), true)
        {
            Scheduler.NavigateCondition += CloseStream;
            _variableHeader = variableHeader;
            if (variableHeader.Entries != null)
            {
                foreach (var upateBaseline in variableHeader.Entries)
                {
                    _uiManager.PrintAddin(upateBaseline);
                }
            }
            _current = new DatabaseScope(this);
            _current.MachineID = StubLoader.ProductInfo.AllocateSolution;
            LicenseApplied += EnablePage;
        }

        public DialogSite Scheduler { get; private set; } = new DialogSite();

        /// <summary>
        /// Lock-free add and remove: each attempt builds a new delegate from a snapshot and stores
        /// it only if the field still holds that snapshot. Otherwise it retries with the value
        /// another thread wrote, so concurrent subscriptions are not lost.
        /// </summary>
        public event Action<Exception> AllocateSolution
        {
            add
            {
                var onRecoverableError = _onRecoverableError;
                Action<Exception> assumedOnRecoverableError;
                do
                {
                    assumedOnRecoverableError = onRecoverableError;
                    var newOnError = (Action<Exception>)Delegate.Combine(assumedOnRecoverableError, value);
                    // CompareExchange returns the value it found, so the loop repeats exactly when
                    // another thread changed the field since the snapshot.
                    onRecoverableError = Interlocked.CompareExchange(ref _onRecoverableError, newOnError, assumedOnRecoverableError);
                } while (onRecoverableError != assumedOnRecoverableError);
            }
            remove
            {
                var onRecoverableError = _onRecoverableError;
                Action<Exception> assumedOnRecoverableError;
                do
                {
                    assumedOnRecoverableError = onRecoverableError;
                    var newOnError = (Action<Exception>)Delegate.Remove(assumedOnRecoverableError, value);
                    onRecoverableError = Interlocked.CompareExchange(ref _onRecoverableError, newOnError, assumedOnRecoverableError);
                } while (onRecoverableError != assumedOnRecoverableError);
            }
        }

        /// <summary>
        /// True once at least one request has failed since the last successful one.
        /// </summary>
        public bool RegisterPackage => _requestRetryCount > 0;

        public LicenseStatusMode ExtractTemplate => _current.EffectiveMode;

        /// <summary>
        /// Gated by _useSmartLicense, unlike PrintAddin below, which always returns the same set.
        /// </summary>
        public ControlSet CloneFile
        {
            get
            {
                if (!_useSmartLicense)
                {
                    return null;
                }
                return _uiManager;
            }
        }

        public ControlSet PrintAddin()
        {
            return _uiManager;
        }

        /// <summary>
        /// Loads once. If Load returns null, a new IconService is cached instead, so later calls
        /// neither reload nor see null. Nothing is saved until a Save call.
        /// </summary>
        public IconService RegisterTextFile => _cachedOutline ?? (_cachedOutline = _variableHeader.Load() ?? new IconService());

        /// <summary>
        /// Same compare-exchange subscription loop as AllocateSolution, over
        /// _licenseAppliedDelegate.
        /// </summary>
        public event MenuItem LicenseApplied
        {
            add
            {
                var licenseAppliedDelegate = _licenseAppliedDelegate;
                MenuItem assumedLicenseAppliedDelegate;
                do
                {
                    assumedLicenseAppliedDelegate = licenseAppliedDelegate;
                    var newDelegate = (MenuItem)Delegate.Combine(assumedLicenseAppliedDelegate, value);
                    licenseAppliedDelegate = Interlocked.CompareExchange(ref _licenseAppliedDelegate, newDelegate, assumedLicenseAppliedDelegate);
                } while (licenseAppliedDelegate != assumedLicenseAppliedDelegate);
            }
            remove
            {
                var licenseAppliedDelegate = _licenseAppliedDelegate;
                MenuItem assumedLicenseAppliedDelegate;
                do
                {
                    assumedLicenseAppliedDelegate = licenseAppliedDelegate;
                    var newDelegate = (MenuItem)Delegate.Remove(assumedLicenseAppliedDelegate, value);
                    licenseAppliedDelegate = Interlocked.CompareExchange(ref _licenseAppliedDelegate, newDelegate, assumedLicenseAppliedDelegate);
                } while (licenseAppliedDelegate != assumedLicenseAppliedDelegate);
            }
        }
        /// <summary>
        /// Same loop over _remoteLicenseAppliedDelegate. EnablePage raises this event after each
        /// LicenseApplied.
        /// </summary>
        public event MenuItem RemoteLicenseApplied
        {
            add
            {
                var remoteLicenseAppliedDelegate = _remoteLicenseAppliedDelegate;
                MenuItem assumedRemoteLicenseAppliedDelegate;
                do
                {
                    assumedRemoteLicenseAppliedDelegate = remoteLicenseAppliedDelegate;
                    var newDelegate = (MenuItem)Delegate.Combine(assumedRemoteLicenseAppliedDelegate, value);
                    remoteLicenseAppliedDelegate = Interlocked.CompareExchange(ref _remoteLicenseAppliedDelegate, newDelegate, assumedRemoteLicenseAppliedDelegate);
                } while (remoteLicenseAppliedDelegate != assumedRemoteLicenseAppliedDelegate);
            }
            remove
            {
                var remoteLicenseAppliedDelegate = _remoteLicenseAppliedDelegate;
                MenuItem assumedRemoteLicenseAppliedDelegate;
                do
                {
                    assumedRemoteLicenseAppliedDelegate = remoteLicenseAppliedDelegate;
                    var newDelegate = (MenuItem)Delegate.Remove(assumedRemoteLicenseAppliedDelegate, value);
                    remoteLicenseAppliedDelegate = Interlocked.CompareExchange(ref _remoteLicenseAppliedDelegate, newDelegate, assumedRemoteLicenseAppliedDelegate);
                } while (remoteLicenseAppliedDelegate != assumedRemoteLicenseAppliedDelegate);
            }
        }
        /// <summary>
        /// Same loop over _cleanupDelegate, which HideDatabase invokes with licenses from server
        /// results.
        /// </summary>
        public event EditorTable CleanComponent
        {
            add
            {
                var cleanupDelegate = _cleanupDelegate;
                EditorTable assumedCleanupDelegate;
                do
                {
                    assumedCleanupDelegate = cleanupDelegate;
                    var newDelegate = (EditorTable)Delegate.Combine(assumedCleanupDelegate, value);
                    cleanupDelegate = Interlocked.CompareExchange(ref _cleanupDelegate, newDelegate, assumedCleanupDelegate);
                } while (cleanupDelegate != assumedCleanupDelegate);
            }
            remove
            {
                var cleanupDelegate = _cleanupDelegate;
                EditorTable assumedCleanupDelegate;
                do
                {
                    assumedCleanupDelegate = cleanupDelegate;
                    var newDelegate = (EditorTable)Delegate.Remove(assumedCleanupDelegate, value);
                    cleanupDelegate = Interlocked.CompareExchange(ref _cleanupDelegate, newDelegate, assumedCleanupDelegate);
                } while (cleanupDelegate != assumedCleanupDelegate);
            }
        }

        /// <summary>
        /// An implementation of ILicenseService's property.
        /// </summary>
        public LicenseStatusMode CloseDialog
        {
            get
            {
                // Unlike RegisterTextFile, this has no fallback, so a null from Load
                // makes the next line throw.
                if (_cachedOutline == null)
                {
                    _cachedOutline = _variableHeader.Load();
                }
                return _cachedOutline.DeactivatedMode;
            }
        }

        /// <summary>
        /// Builds a fresh license through ValidateLicense and applies it by its ID. ApplyLicense
        /// throws unless that ID was registered earlier through DisposeToolbar.
        /// </summary>
        public void EnableDirectory()
        {
            var localLicense = ValidateLicense();
            ApplyLicense(localLicense.ID, localLicense.EffectiveMode);
        }

        public void IncreaseTextFile(ConditionContext fileIO)
        {
            _fileIO = fileIO;
        }

        /// <summary>
        /// Sets the flag that CloneFile checks before exposing the UI set.
        /// </summary>
        public void InsertToolbar(bool data)
        {
            _useSmartLicense = data;
        }

        /// <summary>
        /// Writes a static field, so the value is shared by every DatabaseScope. DeleteActivity
        /// passes it when parsing server responses.
        /// </summary>
        public void BatchBuildServer(string serverURL)
        {
            DatabaseScope.captionInstance = serverURL;
        }

        public void ToggleStore(BitmapManager localAddin)
        {
            _uiManager.PrintAddin(localAddin);
        }

        /// <summary>
        /// Determine whether a license key is a valid format and string.
        /// </summary>
        public bool CanApplyLicenseKey(string licenseKey, out AssemblyManager parsedKey, out string error)
        {
            // Pure format check through the static DatabaseScope.ToggleStore; no server request is
            // made.
            return DatabaseScope.ToggleStore(licenseKey, out parsedKey, out error);
        }

        public ILicense GetCurrent()
        {
            return _current;
        }

        /// <summary>
        /// Wraps the current license in a RemoteLicense and calls its ExtractTemplate with this
        /// service before returning it.
        /// </summary>
        public ILicense SelectGroup()
        {
            var snapshot = new RemoteLicense(_current);
            snapshot.ExtractTemplate(this);
            return snapshot;
        }

        public Task<ILicense> HandlePowerUpUrl(Uri uri)
        {
            // Parses the URI query into key/value pairs and reads the key and username under fixed
            // names. Both must be non-null and the host must match the expected constant,
            // otherwise ArgumentException is thrown.
            var kvParams = EmulatorStream.NavigateCondition(uri.Query);
            var licenseKey = kvParams[StubToken.NavigateCondition(64116)];
            var username = kvParams[StubToken.NavigateCondition(64123)];
            if (uri.Host != StubToken.NavigateCondition(64132) || licenseKey == null || username == null)
            {
                throw new ArgumentException(StubToken.NavigateCondition(64143));
            }
            return ValidateLicenseKey(licenseKey, username, null, ProjectInfo.captionInstance);
        }

        /// <summary>
        /// Writes the mode into the cached settings and persists them. It expects _cachedOutline to
        /// have been loaded by RegisterTextFile or CloseDialog first.
        /// </summary>
        public void Join(LicenseStatusMode mode)
        {
            _cachedOutline.DeactivatedMode = mode;
            _variableHeader.Save(_cachedOutline);
        }

        public void ContinueOveruse(string licenseID)
        {
            GetLicense(licenseID).ContinueOveruse();
        }

        public void RefreshFromServer(string licenseID)
        {
            GetLicense(licenseID).RefreshFromServer();
        }

        /// <summary>
        /// Shared lookup for ContinueOveruse and RefreshFromServer. An unknown ID throws a plain
        /// Exception whose formatted message includes the ID.
        /// </summary>
        private DatabaseScope GetLicense(string licenseID)
        {
            DatabaseScope license;
            if (!_assembler.TryGetValue(licenseID, out license))
            {
                throw new Exception(VectorContext.NavigateCondition(StubToken.NavigateCondition(64218), licenseID));
            }
            return license;
        }

        /// <summary>
        /// Steps run in order: look up the license (throwing if unknown), set its mode, make it
        /// current, save settings, then raise LicenseApplied. Handlers therefore see the new
        /// current license.
        /// </summary>
        public void ApplyLicense(string licenseID, LicenseStatusMode mode)
        {
            var localLicense = GetLicense(licenseID);

            // If the mode is none then re-use whatever mode has already been configured.
            if (mode == LicenseStatusMode.None)
            {
                // Reading RegisterTextFile here also guarantees _cachedOutline is loaded before
                // the Save below.
                mode = RegisterTextFile.DeactivatedMode;
            }

            localLicense.GenerateStub(mode);

            _current = localLicense;

            _variableHeader.Save(_cachedOutline);
            _licenseAppliedDelegate?.Invoke(localLicense);
        }

        /// <summary>
        /// Unlike ApplyLicense, this leaves _current unchanged and raises no event. It only passes
        /// the mode to the registered license and saves settings.
        /// </summary>
        public void ApplyLicenseOnRestart(string licenseID, LicenseStatusMode mode)
        {
            DatabaseScope licenseOnTheSide;
            if (!_assembler.TryGetValue(licenseID, out licenseOnTheSide))
            {
                throw new Exception(VectorContext.NavigateCondition(StubToken.NavigateCondition(64218), licenseID));
            }
            licenseOnTheSide.IncreaseReference(mode);
            _variableHeader.Save(_cachedOutline);
        }

        /// <summary>
        /// Applies the mode to the existing current license and returns that same object, not a new
        /// one.
        /// </summary>
        public ILicense ChangeEffectiveMode(LicenseStatusMode mode)
        {
            _current.Apply(mode);

            return _current;
        }

        /// <summary>
        /// The new license runs CleanComponent but is not added to _assembler, so ApplyLicense can
        /// find it only if DisposeToolbar registered that ID.
        /// </summary>
        public ILicense ValidateLicense()
        {
            var license = new DatabaseScope(this);
            license.CleanComponent();
            return license;
        }

        #region HTTP Request Handling

        /// <summary>
        /// Because this is async void, the caller cannot observe failures. Every exception goes to
        /// the recoverable-error event, and a result goes to HideDatabase.
        /// </summary>
        public async void UnregisterDrive(string licenseKey, string username, string email)
        {
            try
            {
                var license = await ValidateLicenseKey(licenseKey, username, email, ProjectInfo.captionInstance).ConfigureAwait(false);
                HideDatabase(license);
            }
            catch (Exception ex)
            {
                _onRecoverableError?.Invoke(ex);
            }
        }

        public async Task<ILicense> ValidateLicenseKey(string licenseKey, string username, string email, string overuseOverride)
        {
            // Normalises input before parsing: null becomes empty, otherwise it is trimmed and
            // upper-cased, so " ab-12 " becomes "AB-12".
            licenseKey = (licenseKey == null) ? string.Empty : licenseKey.Trim().ToUpper();

            ILicense ILicense = null;
            DatabaseScope license = new DatabaseScope(this);
            // Parses the key locally first. The result decides whether the server is contacted at
            // all.
            license.RegisterTextFile(licenseKey, username);

            // These two cases don't require internet connection - the format of License Key is wrong, etc.
            if (license.InvalidReason == InvalidReason.InvalidKeyString || license.InvalidReason == InvalidReason.WrongProduct)
            {
                ILicense = license;
            }
            else
            {
                // The server request starts here, before the Entitled check, so it already runs
                // while the 2-second timer below is pending.
                var overuseOverridenLicenseTask = FindNode(licenseKey, username, email, childUserData: overuseOverride);
                Task postLicenseKeyTask = null;

                // An entitled local license only waits up to 2 seconds. If the timer finishes
                // first, the local license is returned and the still-running request goes to
                // ClearSymbol.
                if (license.Entitled)
                {
                    postLicenseKeyTask = Task.Delay(TimeSpan.FromSeconds(2));

                    if (await Task.WhenAny(overuseOverridenLicenseTask, postLicenseKeyTask).ConfigureAwait(false) == postLicenseKeyTask)
                    {
                        ClearSymbol(overuseOverridenLicenseTask);
                        ILicense = license;
                    }
                }

                // Don't put this into an else clause - the code needs to handle both cases and have the same behavior in either case:
                if (ILicense == null)
                {
                    // Reached when the key is not entitled or the server answered within 2
                    // seconds. A bundle result is returned as is; any other result keeps the local
                    // license but takes the server's ExceptionBundle.
                    var response = await overuseOverridenLicenseTask.ConfigureAwait(false);
                    ILicense = response;
                    if (ILicense.Source != EntitlementSource.Bundle)
                    {
                        license.ExceptionBundle = ILicense.ExceptionBundle;
                        ILicense = license;
                    }
                }
            }

            return ILicense;
        }
        #endregion

        #region private and protected

        /// <summary>
        /// Observes a request whose answer arrived too late to be returned. A late bundle result is
        /// still delivered through HideDatabase, and failures go to the recoverable-error event
        /// instead of being lost in async void.
        /// </summary>
        private async void ClearSymbol(Task<ILicense> overuseOverridenLicenseTask)
        {
            try
            {
                var ILicense = await overuseOverridenLicenseTask.ConfigureAwait(false);

                if (ILicense.Source == EntitlementSource.Bundle)
                {
                    HideDatabase(ILicense);
                }
            }
            catch (Exception e)
            {
                _onRecoverableError?.Invoke(e);
            }
        }

        /// <summary>
        /// Does not throw on request failure. It always returns a license stamped with the machine
        /// ID: filled from the response when one arrives, or marked with the exception otherwise.
        /// </summary>
        private async Task<ILicense> FindNode(string licenseKey, string username, string email, string childUserData = null)
        {
            var simulatedLicense = new DatabaseScope(this);
            simulatedLicense.MachineID = StubLoader.ProductInfo.AllocateSolution;
            try
            {
                var response = await DeleteActivity(licenseKey, username, email, false, childUserData).ConfigureAwait(false);
                if (response != null)
                {
                    simulatedLicense.PrintAddin(response, licenseKey, username);
                }
            }
            catch (Exception ex)
            {
                // The error is reported only when ConnectionInvoker.NavigateCondition returns null
                // for it; either way the license records the exception.
                if (ConnectionInvoker.NavigateCondition(ex) == null)
                {
                    _onRecoverableError?.Invoke(ex);
                }
                simulatedLicense.UnregisterDrive(ex);
            }
            return simulatedLicense;
        }

        /// <summary>
        /// Builds the request parameters, waits for the throttle, sends through _fileIO and parses
        /// the reply. On failure it increments the retry count, waits 10 ms and throws a
        /// WindowTable that wraps the original exception.
        /// </summary>
        public async Task<ConnectionTable> DeleteActivity(string licenseKey, string username, string email, bool incBundleValues, string overuseOverride = null)
        {
            var uriCookies = new Dictionary<string, string>();
            uriCookies[StubToken.NavigateCondition(62035)] = username;
            uriCookies[StubToken.NavigateCondition(149535)] = licenseKey;
            uriCookies[StubToken.NavigateCondition(149550)] = StubLoader.ProductInfo.AllocateSolution;
            uriCookies[StubToken.NavigateCondition(99509)] = StubLoader.NavigateCondition.AllocateSolution;
            uriCookies[StubToken.NavigateCondition(149567)] = VectorContext.NavigateCondition(StubToken.NavigateCondition(149574), StubLoader.NavigateCondition.Platform);
            uriCookies[StubToken.NavigateCondition(63474)] = email;
            if (!string.IsNullOrEmpty(overuseOverride))
            {
                // The override value is used as a parameter name here, paired with a fixed value,
                // not sent as a value.
                uriCookies[overuseOverride] = StubToken.NavigateCondition(63451);
            }
            // The extra entry is added only when bundle values are not requested.
            if (!incBundleValues)
            {
                uriCookies[StubToken.NavigateCondition(149599)] = ProjectResolver.NavigateCondition(StubLoader.ProductInfo.NavigateCondition, StubToken.NavigateCondition(149612), StubLoader.ProductInfo.UpdateOutline);
            }

            var response = string.Empty;

            try
            {
                // Throttle example: with RequestInterval 7 s and the last request 5 s ago, this
                // waits 2 s. Once more than 7 s have passed, there is no wait.
                var timeSinceLastLicenseServerHit = DateTime.UtcNow - _lastAccessTime;
                if (timeSinceLastLicenseServerHit <= RequestInterval)
                {
                    await Task.Delay(RequestInterval - timeSinceLastLicenseServerHit).ConfigureAwait(false);
                }
                // The timestamp is taken at send time, before the await, so the next request is
                // spaced from this one's start.
                _lastAccessTime = DateTime.UtcNow;
                response = await _fileIO.NavigateCondition(uriCookies).ConfigureAwait(false);
                // A successful send clears the backoff that PrintMemory applies.
                _requestRetryCount = 0;
            }
            catch (Exception ex)
            {
                _requestRetryCount++;

                await Task.Delay(TimeSpan.FromMilliseconds(10)).ConfigureAwait(false);

                throw new WindowTable(ex);
            }

            // Parsed with the server value that BatchBuildServer may have set on DatabaseScope.
            var license = ConnectionTable.InsertToolbar(response, DatabaseScope.captionInstance, true);

            return license;
        }
        #endregion

        public void QuoteActivator(DateTime now, DateTime lastServiceCheck, DateTime nextServiceCheck)
        {
            _uiManager.IncreaseTextFile(now, lastServiceCheck, nextServiceCheck);
        }

        /// <summary>
        /// Raises CleanComponent. Bundle results from UnregisterDrive and ClearSymbol arrive here.
        /// </summary>
        public void HideDatabase(ILicense newLicense)
        {
            _cleanupDelegate?.Invoke(newLicense);
        }

        /// <summary>
        /// Registers a license so that ApplyLicense and related calls can find it. A repeated ID
        /// throws.
        /// </summary>
        public void DisposeToolbar(DatabaseScope license)
        {
            _assembler.Add(license.ID, license);
        }

        /// <summary>
        /// Return the next heartbeat time, backing off according to the number of failed requests.
        /// </summary>
        public DateTime PrintMemory(DateTime optimisticNextServiceCheck)
        {
            // Backoff grows 10 minutes per failure and is capped at 100 failures: 0 failures gives
            // 5 minutes, 3 gives 35, and 100 or more gives 1005.
            var retryTimeIncrementInMinutes = 5 + Math.Min(_requestRetryCount, 100) * 10;
            var nextServiceCheck = DateTime.UtcNow.AddMinutes(retryTimeIncrementInMinutes);

            // DockingPaneContext.NavigateCondition decides between the two times. When it returns
            // true, the backoff time wins.
            if (DockingPaneContext.NavigateCondition(optimisticNextServiceCheck, nextServiceCheck))
            {
                return nextServiceCheck;
            }

            return optimisticNextServiceCheck;
        }

        /// <summary>
        /// Forwards directly to the current transport.
        /// </summary>
        public Task<string> GenerateStub(string uriPosition, bool searchQuery)
        {
            return _fileIO.UpdateOutline(uriPosition, searchQuery);
        }

        /// <summary>
        /// Forwards directly to the current transport.
        /// </summary>
        public Task IncreaseReference(string uriPosition)
        {
            return _fileIO.AllocateSolution(uriPosition);
        }

        /// <summary>
        /// Reloads only when something has already been loaded, so an unloaded cache stays lazy. If
        /// Load returns null, the cache becomes null again.
        /// </summary>
        public void ReplaceStub()
        {
            if (_cachedOutline != null)
            {
                _cachedOutline = _variableHeader.Load();
            }
        }

        /// <summary>
        /// Disposes the base service first, then the current license if there is one, reading the
        /// field once into a local.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            var current = _current;
            if (current == null)
            {
                return;
            }
            current.Dispose();
        }

        public string[] GetDebugInfo(bool incBundleValues = true, bool includeKey = true)
        {
            List<string> debugInfo = new List<string>();
            // Casts the current license to DatabaseScope; that holds for every value this class
            // assigns to _current.
            DatabaseScope currentLicense = (DatabaseScope)GetCurrent();
            debugInfo.AddRange(currentLicense.AllocateSolution(true, true));
            // Appends one formatted line built from Scheduler.CloneFile() after the license's own
            // lines.
            debugInfo.Add(VectorContext.NavigateCondition(StubToken.NavigateCondition(64283), Scheduler.CloneFile()));

            return debugInfo.ToArray();
        }

        /// <summary>
        /// Scheduler errors are routed to the same recoverable-error event as request failures.
        /// </summary>
        private void CloseStream(Exception ex)
        {
            _onRecoverableError?.Invoke(ex);
        }

        /// <summary>
        /// Subscribed in the constructor, so every LicenseApplied notification is passed on to
        /// RemoteLicenseApplied with the same license.
        /// </summary>
        private void EnablePage(ILicense newLicense)
        {
            _remoteLicenseAppliedDelegate?.Invoke(newLicense);
        }
    }
}
