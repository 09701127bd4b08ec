namespace CoreLib
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using Seldevel.ExceptionManagement;
    using Seldevel.Common;
    using Seldevel.Licensing;
    using Utils;
    using Remoting;

    [HasSurrogateType(typeof(RemoteLicense))]
    public partial class DatabaseScope : ILicense, IDisposable
    {
        LineInfo someEditor;
        ConnectionTable serverRenewableLicense;
        string originalSerializedOrEncryptedBundle;

        bool serverLicenseRequired = false;
        bool isLicenseLocked = false;
        bool applied;
        string messageForUser;
        bool serverCheckPending;
        ExceptionBundle exceptionBundle;

        string replacesFile;

        string licenseKeyCode;
        DateTime maintenanceGoodThrough;
        bool activeTrial = false;
        bool trialExpired;
        int trialDaysRemaining;
        int daysRunInTrial;
        DateTime trialExpirationDate;
        public int trialRunCount;
        DateTime installDate;
        string username;
        string email;

        string machineID;
        string appVersion = StubLoader.NavigateCondition.AllocateSolution;
        DateTime buildDate;
        public static string Countersigned = StubToken.NavigateCondition(62052);
        public static string captionInstance;

        public DatabaseScope(LineInfo dbc)
        {
            // Each instance gets a new ID. The editor later finds the instance to apply by this
            // ID.
            ID = Guid.NewGuid().ToString();
            someEditor = dbc;
            someEditor.DisposeToolbar(this);
            MachineID = StubLoader.ProductInfo.AllocateSolution;
        }
        #region Properties

        /// <summary>
        /// Locks the current ILicense object against further changes
        /// </summary>
        public void LockLicense()
        {
            isLicenseLocked = true;
        }

        void UnlockLicense()
        {
            isLicenseLocked = false;
        }

        /// <summary>
        /// Throws when the current ILicense object is locked against changes
        /// </summary>
        void CheckLock()
        {
            if (isLicenseLocked)
            {
                throw new Exception(StubToken.NavigateCondition(60334));
            }
        }

        /// <summary>
        /// identifier for "this" license instance
        /// </summary>
        public string ID
        {
            get { return replacesFile; }
            set
            {
                CheckLock();
                replacesFile = value;
            }
        }

        /// <summary>
        /// flag indicating that eventual exercise of this license (i.e. allowed functionality) will occur only after server check
        /// </summary>
        public bool ServerCheckPending
        {
            get { return serverCheckPending; }
            set { serverCheckPending = value; }
        }

        /// <summary>
        /// exception recorded while obtaining these licensing inputs
        /// </summary>
        public ExceptionBundle ExceptionBundle
        {
            get { return exceptionBundle; }
            set { exceptionBundle = value; }
        }

        /// <summary>
        /// Flag indicating that these inputs have been applied to the current execution environment
        /// </summary>
        public bool Applied
        {
            get { return applied; }
            set
            {
                CheckLock();
                applied = value;
            }
        }

        /// <summary>
        /// String explaining the inputs' result to the user
        /// </summary>
        public string MessageForUser
        {
            get { return messageForUser; }
            set
            {
                CheckLock();
                messageForUser = value;
            }
        }
        SubscriptionStatus subscriptionStatus;
        /// <summary>
        /// Value indicating the simple subscription status of the provided license entitlement
        /// </summary>
        public SubscriptionStatus SubscriptionStatus
        {
            get { return subscriptionStatus; }
            set { subscriptionStatus = value; }
        }
        /// <summary>
        /// Flag indicating whether the current license arguments (key,serverdata) are sufficient to grant the requested license entitlement mode.
        /// </summary>
        public bool IsOK
        {
            get
            {
                // A grant counts only when the inputs asked for exactly the mode they won. A
                // Professional request refused down to Free is not OK.
                if (AttemptedMode == EntitledMode)
                {
                    return Entitled;
                }
                return false;
            }
        }

        List<LicenseStatusMode> allowedModes;
        /// <summary>
        /// list of permissible product entitlement modes
        /// </summary>
        public List<LicenseStatusMode> AllowedModes
        {
            get { return allowedModes; }
            set { allowedModes = value; }
        }

        EntitlementSource source;
        /// <summary>
        /// The input vehicle for the provided license entitlements
        /// </summary>
        public EntitlementSource Source
        {
            get { return source; }
            set
            {
                CheckLock();
                source = value;
            }
        }

        LicenseStatusMode entitledMode;
        /// <summary>
        /// Entitlement mode indicating the effective mode that these inputs are sufficient to entitle
        /// </summary>
        public LicenseStatusMode EntitledMode
        {
            get { return entitledMode; }
            set
            {
                CheckLock();
                entitledMode = value;
            }
        }

        LicenseStatusMode effectiveMode;
        /// <summary>
        /// The entitlement mode requested by the product implementation
        /// </summary>
        public LicenseStatusMode EffectiveMode
        {
            get { return effectiveMode; }
            set
            {
                CheckLock();
                effectiveMode = value;
            }
        }

        LicenseStatusMode attemptedMode;
        /// <summary>
        /// Entitlement mode indicated by the provided licensing inputs
        /// </summary>
        public LicenseStatusMode AttemptedMode
        {
            get { return attemptedMode; }
            set
            {
                CheckLock();
                attemptedMode = value;
            }
        }

        /// <summary>
        /// Formatted license key code for keyCode license
        /// </summary>
        public string LicenseKeyCode
        {
            get { return licenseKeyCode; }
            set
            {
                CheckLock();
                licenseKeyCode = value;
            }
        }

        /// <summary>
        /// DateTime indicating last validity for eligible updates
        /// </summary>
        public DateTime MaintenanceGoodThrough
        {
            get { return maintenanceGoodThrough; }
            set
            {
                CheckLock();
                maintenanceGoodThrough = value;
            }
        }

        InvalidReason invalidReason;
        /// <summary>
        /// Enumeration indicating that some aspect of the given inputs is invalid.
        /// </summary>
        public InvalidReason InvalidReason
        {
            get { return invalidReason; }
            set
            {
                CheckLock();
                invalidReason = value;
            }
        }

        /// <summary>
        /// Boolean flag indicating whether the inputs indicate successful entitlement of the product implementation as requested
        /// </summary>
        public bool Entitled
        {
            get { return RegisterPackage(); }
        }

        /// <summary>
        /// Boolean indicating whether the input data indicate a legitimate customer product registration
        /// </summary>
        public bool Registered
        {
            get
            {
                // Only a bundle or a key code counts as registered. A trial or no data does not.
                if (Source == EntitlementSource.Bundle || Source == EntitlementSource.KeyCode)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// appropriate time indicated by these license inputs
        /// </summary>
        public DateTime IssueDate
        {
            get
            {
                if (serverRenewableLicense == null)
                    return DateTime.MinValue;
                return serverRenewableLicense.RequestIssuedTime;
            }
        }

        /// <summary>
        /// appropriate time indicated by these license inputs
        /// </summary>
        public DateTime? StopDate
        {
            get
            {
                if (serverRenewableLicense == null)
                {
                    DateTime? result = default(DateTime?);
                    return result;
                }
                return serverRenewableLicense.StopDate;
            }
            set { throw new Exception("Can't modify"); }
        }

        /// <summary>
        /// appropriate time indicated by these license inputs
        /// </summary>
        public DateTime ExpirationDate
        {
            get
            {
                if (serverRenewableLicense == null)
                {
                    return DateTime.MinValue;
                }
                return serverRenewableLicense.Expiration;
            }
        }

        /// <summary>
        /// Flag indicating whether these license inputs indicate an active trial period
        /// </summary>
        public bool ActiveTrial
        {
            get { return activeTrial; }
            set
            {
                CheckLock();
                activeTrial = value;
            }
        }

        /// <summary>
        /// Flag indicating whether these license inputs indicate an expired trial period
        /// </summary>
        public bool TrialExpired
        {
            get { return trialExpired; }
            set
            {
                CheckLock();
                trialExpired = value;
            }
        }

        /// <summary>
        /// number of days before trial period indicated by these license inputs concludes
        /// </summary>
        public int TrialDaysRemaining
        {
            get { return trialDaysRemaining; }
            set
            {
                CheckLock();
                trialDaysRemaining = value;
            }
        }

        /// <summary>
        /// number of days currently indicated within "current" trial period
        /// </summary>
        public int DaysRunInTrial
        {
            get { return daysRunInTrial; }
            set
            {
                CheckLock();
                daysRunInTrial = value;
            }
        }

        /// <summary>
        /// date indicated as the end of the "current" trial period indicated by these license inputs
        /// </summary>
        public DateTime TrialExpirationDate
        {
            get { return trialExpirationDate; }
            set
            {
                CheckLock();
                trialExpirationDate = value;
            }
        }

        /// <summary>
        /// number of recorded trial "runs" within current trial period indicated by these license inputs
        /// </summary>
        public int TrialRunCount
        {
            get { return trialRunCount; }
            set
            {
                CheckLock();
                trialRunCount = value;
            }
        }

        /// <summary>
        /// Dat on which "current" installation is indicated by these license inputs
        /// </summary>
        public DateTime InstallDate
        {
            get { return installDate; }
            set
            {
                CheckLock();
                installDate = value;
            }
        }

        /// <summary>
        /// registrant user name as indicated by these license inputs
        /// </summary>
        public string Username
        {
            get { return username; }
            set
            {
                CheckLock();
                username = value;
            }
        }

        /// <summary>
        /// registrant email address indicated by these license inputs
        /// </summary>
        public string Email
        {
            get { return email; }
            set
            {
                CheckLock();
                email = value;
            }
        }

        /// <summary>
        /// number of licensed entitlements indicated by these license inputs
        /// </summary>
        public int LicenseCount
        {
            get
            {
                if (serverRenewableLicense == null)
                    return 0;
                return serverRenewableLicense.LicenseCount;
            }
            set { throw new Exception("Can't modify"); }
        }

        /// <summary>
        /// output of LicenseCount converted to string value
        /// </summary>
        public string LicenseCountString
        {
            get { return LicenseCount.ToString(); }
        }

        /// <summary>
        /// single identifier for the local host machine
        /// </summary>
        public string MachineID
        {
            get { return machineID; }
            set
            {
                CheckLock();
                machineID = value;
            }
        }

        /// <summary>
        /// string for identifying the reporting application
        /// </summary>
        public string ProgramVersion
        {
            get { return appVersion; }
            set
            {
                CheckLock();
                appVersion = value;
            }
        }

        /// <summary>
        /// Indicates whether a named property is set as true in the signed data coming from a server for a bundle license
        /// </summary>
        /// <param name="FlagName"></param>
        /// <returns></returns>
        public bool HasServerFlag(string FlagName)
        {
            if (serverRenewableLicense == null)
                return false;
            return serverRenewableLicense.Flags.Contains(FlagName);
        }

        /// <summary>
        /// Indicates the value of a requested property in the signed data coming from a server for a bundle license
        /// </summary>
        /// <param name="ParamName"></param>
        /// <returns></returns>
        public string ServerValue(string ParamName)
        {
            if (serverRenewableLicense == null)
                return string.Empty;
            return serverRenewableLicense.RegisterPackage(ParamName);
        }

        /// <summary>
        /// flag indicating whether the user can enable the simulation feature of the licensing system
        /// </summary>
        public bool SimulatorEnabled
        {
            get
            {
                if (serverRenewableLicense != null)
                {
                    if (serverRenewableLicense.Groups != null)
                        return serverRenewableLicense.Groups.Contains(StubToken.NavigateCondition(60534));
                }
                return false;
            }
        }

        /// <summary>
        /// key code from online server that allows continuation despite activation overuse
        /// </summary>
        public string OveruseOverrideKey
        {
            get { return serverRenewableLicense?.OveruseOverride; }
            set { }
        }

        /// <summary>
        /// message generated by the server indicating overuse
        /// </summary>
        public string OveruseMessage
        {
            get
            {
                if (serverRenewableLicense == null)
                    return string.Empty;
                return serverRenewableLicense.OveruseMessage;
            }
            set { }
        }

        /// <summary>
        /// if true then it is suggested UI allow "continue" option
        /// </summary>
        public bool CanContinueOveruse
        {
            get
            {
                if (serverRenewableLicense != null)
                    return serverRenewableLicense.CanOveruseOverride;
                return false;
            }
            set { }
        }

        /// <summary>
        /// message generated by the server indicating maintenance status
        /// </summary>
        public string MaintenanceMessage
        {
            get
            {
                if (serverRenewableLicense == null)
                    return string.Empty;
                return serverRenewableLicense.MaintenanceMessage;
            }
            set { }
        }

        /// <summary>
        /// address generated by the server for maintenance guidance
        /// </summary>
        public string MaintenanceURL
        {
            get
            {
                if (serverRenewableLicense == null || !EditorHelper.NavigateCondition(serverRenewableLicense.MaintenanceUrl, AspectStream.captionInstance))
                    return string.Empty;
                return serverRenewableLicense.MaintenanceUrl.OriginalString;
            }
            set { }
        }

        /// <summary>
        /// flag indicating whether licensing inputs indicate an entitlement that is subject to periodic renewal
        /// </summary>
        public bool IsSubscription
        {
            get
            {
                if (serverRenewableLicense == null)
                    return false;
                return serverRenewableLicense.IsSubscription;
            }
            set { }
        }

        /// <summary>
        /// If latest data not available from server, this is the end of the existing license term
        /// </summary>
        public DateTime SubscriptionRenewalDate
        {
            get
            {
                if (serverRenewableLicense == null)
                    return DateTime.MinValue;
                return serverRenewableLicense.SubRenew;
            }
            set { }
        }

        /// <summary>
        /// Indicates whether a server check is recommended so subscription can be renewed or can transition to lapsed status
        /// </summary>
        public bool SubscriptionNeedsServerCheck
        {
            get
            {
                if (serverRenewableLicense == null)
                    return false;
                // SubRenew is compared with UtcNow, so it is taken to be stored in UTC.
                return serverRenewableLicense.SubRenew < DateTime.UtcNow;
            }

            set { }
        }

        /// <summary>
        /// Indicates whether a paid mode with active maintenance is in effect
        /// </summary>
        public bool CloneFile
        {
            get
            {
                // Maintenance matters only for a paid edition. Free mode always reports false.
                if (IsProMode() || IsStdMode()) return IsMaintenanceActive();
                return false;
            }
            set { }
        }

        /// <summary>
        /// Build Date of currently running version (DateTime.MaxValue if this is not known)
        /// </summary>
        public DateTime BuildDate
        {
            get { return buildDate; }
            set
            {
                CheckLock();
                buildDate = value;
            }
        }


        #endregion

        /// <summary>
        /// Applies a license bundle and sets the registrant user name
        /// </summary>
        /// <param name="bundle"></param>
        /// <param name="licenseKey"></param>
        /// <param name="userName"></param>
        public void PrintAddin(ConnectionTable bundle, string licenseKey, string userName)
        {
            // Bundles that did not just come from the server get a server check when they fail in
            // a way the server can fix. Fresh bundles are taken as they are.
            LoadBundle(bundle, licenseKey, false, !bundle.FreshFromServer);
            // SetEntitled leaves the instance locked, so the lock is lifted just long enough to
            // set Username and then put back.
            if (isLicenseLocked)
            {
                UnlockLicense();
                try
                {
                    Username = userName;
                }
                finally { LockLicense(); }
            }
            else
            {
                Username = userName;
            }
        }

        /// <summary>
        /// Information from single key is applied to this instance
        /// </summary>
        /// <param name="keyCode"></param>
        /// <param name="userName"></param>
        public void RegisterTextFile(string keyCode, string userName)
        {
            // Keys are matched trimmed and upper-case, so spacing and letter case in the typed key
            // do not matter.
            keyCode = keyCode.Trim().ToUpper();
            Username = userName;
            AssemblyManager t = AssemblyManager.RegisterTextFile(keyCode, false);
            if (!t.NavigateCondition)
            {
                SetUnentitled(InvalidReason.InvalidKeyString, t.CloneFile);
                return;
            }
            if (t.Product != AssemblyManager.ImageSite.uriPosition && t.Product != AssemblyManager.ImageSite.variableHeader)
            {
                SetUnentitled(InvalidReason.WrongProduct, "This key is not valid for the current product.");
                return;
            }
            ApplyKeyCode(t, userName);
        }

        /// <summary>
        /// Information from currently active low level license cache is applied to this instance
        /// </summary>
        public void CleanComponent()
        {
            someEditor.ReplaceStub();
            IconService rlc = someEditor.RegisterTextFile;
            ConnectionTable nuv = ComponentList.captionInstance;
            ControlSet nul = someEditor.CloneFile;

            MachineID = StubLoader.ProductInfo.AllocateSolution;

            // A stored bundle is parsed first. When a key code is also stored and does not match
            // the key inside the bundle, the bundle is dropped and cleared from the stored state,
            // and the key code path below is used instead.
            if (rlc.AllocateSolution) // A STORED SERVER BUNDLE
            {
                nuv = ConnectionTable.InsertToolbar(rlc.akw, Countersigned, false);

                if (rlc.CleanComponent && nuv != null)
                {
                    if (rlc.uriPosition != nuv.LicenseKey)
                    {
                        rlc.akw = string.Empty;
                        nuv = ComponentList.captionInstance;
                    }
                }
            }

            // The order here sets the priority: stored bundle, then key code, then trial, then
            // Free. Only the first match is used.
            if (nuv != null) // THE STORED BUNDLE DETERMINES THIS LICENSE
            {
                Source = EntitlementSource.Bundle;

                LoadBundle(nuv, nuv.LicenseKey, false, true);
            }
            else if (rlc.CleanComponent) // A KEY CODE
            {
                Source = EntitlementSource.KeyCode;

                AssemblyManager lk = AssemblyManager.RegisterTextFile(rlc.uriPosition, false);
                ApplyKeyCode(lk, rlc.variableHeader);

                // Any key except an unreadable one is sent for a server check, even one already
                // refused for a date or product reason. The server may issue a bundle that
                // replaces it.
                if (InvalidReason != InvalidReason.InvalidKeyString)
                {
                    ServerCheckPending = true;
                    someEditor.UnregisterDrive(rlc.uriPosition, rlc.variableHeader, rlc.childUserData); // DOES SERVER CHECK
                }
            }
            else if (nul != null) // A TRIAL LICENSE
            {
                nul.RegisterTextFile();
                ApplyTrial(nul);

                Source = EntitlementSource.Trial;

                // An expired trial reports TrialExpired. A running trial grants Professional with
                // no further server check.
                if (nul.RegisterPackage)
                {
                    SetUnentitled(InvalidReason.TrialExpired, ProjectInfo.captionInstance);
                }
                else
                {
                    SetEntitled(LicenseStatusMode.Professional, false);
                }
            }
            else // NO LICENSE DATA
            {
                Source = EntitlementSource.None;
                SetEntitled(LicenseStatusMode.Free, false);
            }
        }

        /// <summary>
        /// Schedules the re-validation checks for the dates indicated by these license inputs
        /// </summary>
        void ScheduleChecks()
        {
            // Free mode needs no re-checks. The scheduler is only cleared when there is something
            // to schedule.
            if (EffectiveMode == LicenseStatusMode.Free)
                return;

            // Earlier checks are cleared first, so calling this again does not stack duplicate
            // timers.
            someEditor.Scheduler.ExtractTemplate();

            DateTime lastActivityDate = DateTime.MinValue;

            //check the session again once it times out
            if (Source == EntitlementSource.Bundle)
            {
                if (!string.IsNullOrEmpty(serverRenewableLicense.SessionID))
                {
                    if (serverRenewableLicense.SessionTimeoutMinutes != null)
                    {
                        someEditor.Scheduler.AllocateSolution(DateTime.Now.AddMinutes((double)serverRenewableLicense.SessionTimeoutMinutes), CheckSession, StubToken.NavigateCondition(60624));
                    }
                }

                // lastActivityDate tracks the earliest check scheduled so far. A later date is
                // scheduled only when it falls before that one. While it is still MinValue, only
                // the expiration check at the end can be added.
                lastActivityDate = DateTime.MinValue;

                if (serverRenewableLicense.IsSubscription)
                {
                    var rrn = someEditor.PrintMemory(serverRenewableLicense.SubRenew);
                    lastActivityDate = rrn;

                    someEditor.Scheduler.AllocateSolution(rrn, OnSubscriptionRenewal, StubToken.NavigateCondition(60657));
                }

                if (serverRenewableLicense.StopDate != null)
                {
                    // The stop date is scheduled only when it comes before the subscription
                    // renewal. Without a subscription, lastActivityDate is still MinValue and this
                    // never fires.
                    if (serverRenewableLicense.StopDate.HasValue && serverRenewableLicense.StopDate < lastActivityDate)
                    {
                        lastActivityDate = (DateTime)serverRenewableLicense.StopDate;
                        someEditor.Scheduler.AllocateSolution(serverRenewableLicense.StopDate.Value, Revalidate, StubToken.NavigateCondition(60692));
                    }
                }

                // A maintenance expiry already in the past is not scheduled.
                if (serverRenewableLicense.MaintenanceExpiration > DateTime.UtcNow)
                {
                    if (serverRenewableLicense.MaintenanceExpiration < lastActivityDate)
                    {
                        var sww = someEditor.PrintMemory(serverRenewableLicense.MaintenanceExpiration);
                        lastActivityDate = sww;
                        someEditor.Scheduler.AllocateSolution(sww, Revalidate, StubToken.NavigateCondition(60709));
                    }
                }

                // The expiration is always scheduled when nothing else was, so every non-Free
                // bundle gets at least one re-check.
                if (serverRenewableLicense.Expiration < lastActivityDate || lastActivityDate == DateTime.MinValue)
                {
                    var sww = someEditor.PrintMemory(serverRenewableLicense.Expiration);
                    lastActivityDate = sww;
                    someEditor.Scheduler.AllocateSolution(sww, Revalidate, StubToken.NavigateCondition(60752));
                }
            }

            if (Source == EntitlementSource.KeyCode)
            {
                AssemblyManager lk = AssemblyManager.RegisterTextFile(LicenseKeyCode, false);
                var rrn = lk.RegisterPackage;
                // A dated key of this distribution method is re-checked on that date. Any other
                // key is re-checked on its maintenance date, if it has one.
                if (rrn.HasValue && lk.DistMethod == AssemblyManager.ToolboxLoader.childUserData)
                {
                    var sww = someEditor.PrintMemory((DateTime)lk.RegisterPackage);
                    someEditor.Scheduler.AllocateSolution(sww, Revalidate, StubToken.NavigateCondition(60779));
                }
                else
                {
                    rrn = lk.ExtractTemplate;
                    if (rrn.HasValue)
                    {
                        var sww = someEditor.PrintMemory((DateTime)lk.ExtractTemplate);
                        someEditor.Scheduler.AllocateSolution(sww, Revalidate, StubToken.NavigateCondition(60822));
                    }
                }
            }

            if (Source == EntitlementSource.Trial)
            {
                someEditor.Scheduler.AllocateSolution(someEditor.CloneFile.UpdateOutline, Revalidate, StubToken.NavigateCondition(60879));
            }

            if (ConditionDictionary.NavigateCondition(someEditor.RegisterTextFile.uriPosition, "iOS"))
            {
                var t = someEditor.PrintMemory(serverRenewableLicense.SubRenew);
                someEditor.Scheduler.AllocateSolution(t, OnStoreRenewal, StubToken.NavigateCondition(60657));

                t = someEditor.PrintMemory(serverRenewableLicense.MaintenanceExpiration);
                someEditor.Scheduler.AllocateSolution(t, Revalidate, StubToken.NavigateCondition(60709));
            }



        }

        private void CheckSession()
        {
            // The task is handed off with an empty error handler, so a failed session check does
            // nothing.
            var sessionCheck = CheckSessionAsync(false);
            SolutionEditorBitmapScope.UpdateOutline(sessionCheck, (Exception ex) => { });


        }

        private async Task CheckSessionAsync(bool forcenew)
        {
            try
            {
                if (serverRenewableLicense != null)
                {
                    string licenseBundle = string.Empty;
                    licenseBundle = await someEditor.GenerateStub(serverRenewableLicense.SessionID, forcenew).ConfigureAwait(false);

                    // With forcenew, the reply is not parsed and no new check is scheduled.
                    if (forcenew)
                    {
                        serverRenewableLicense.UpdateOutline();
                    }

                    if (forcenew == false)
                    {
                        var qq = EditorDesignerBitmapScope.NavigateCondition(licenseBundle);

                        string str_Status;
                        if (qq.TryGetValue(StubToken.NavigateCondition(149509), out str_Status))
                        {
                            // When the status matches, the stored key is sent for a full server
                            // check instead of renewing the session, and no further session check
                            // is scheduled here.
                            if (string.Equals(str_Status, StubToken.NavigateCondition(149522)))
                            {
                                someEditor.UnregisterDrive(this.LicenseKeyCode, this.Username, this.Email);
                                return;
                            }
                        }

                        string str_TTL;
                        // The session check reschedules itself only when the reply carries a TTL
                        // that parses as minutes. Without it, session checks stop.
                        if (qq.TryGetValue(StubToken.NavigateCondition(63403), out str_TTL))
                        {
                            float fl_TTL;
                            if (float.TryParse(str_TTL, out fl_TTL))
                                someEditor.Scheduler.AllocateSolution(DateTime.Now.AddMinutes(fl_TTL), CheckSession, StubToken.NavigateCondition(60624));
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Validates the license again and applies it when its state changed
        /// </summary>
        void Revalidate()
        {
            // A fresh validation is applied only when its invalid reason differs from the current
            // one. A change of mode with the same reason is not applied.
            var oldExceptionCode = someEditor.GetCurrent().InvalidReason;
            var newRnc = someEditor.ValidateLicense();
            if (oldExceptionCode != newRnc.InvalidReason)
            {
                someEditor.ApplyLicense(newRnc.ID, newRnc.EffectiveMode);
            }
        }

        /// <summary>
        /// Updates this instance according to the provided ConnectionTable object and license key
        /// </summary>
        /// <param name="captiontable"></param>
        /// <param name="key"></param>
        /// <param name="edition"></param>
        void ApplyBundle(ConnectionTable captiontable, string key, bool edition)
        {
            serverRenewableLicense = captiontable;
            this.originalSerializedOrEncryptedBundle = captiontable.OriginalSerializedBundle;
            Source = EntitlementSource.Bundle;
            MessageForUser = serverRenewableLicense.Message;

            // A bad signature stops all further checks and sets serverLicenseRequired, so
            // LoadBundle can ask the server for a fresh bundle when it was called with
            // serverCheck.
            if (serverRenewableLicense.ValidSignature == false)
            {
                SetUnentitled(InvalidReason.InvalidSignature, ProjectInfo.captionInstance);
                serverLicenseRequired = true;
                return;
            }

            // Overuse refuses the bundle when it has just come from the server, or when a stored
            // bundle still carries an overuse message. A stored bundle flagged for overuse but
            // with a blank message passes this check.
            if ((serverRenewableLicense.FreshFromServer && serverRenewableLicense.Overuse) ||
                (serverRenewableLicense.Overuse && !string.IsNullOrWhiteSpace(serverRenewableLicense.OveruseMessage)))
            {
                SetUnentitled(InvalidReason.Overuse, ProjectInfo.captionInstance);
                return;
            }

            if (!serverRenewableLicense.KeyOK)
            {
                SetUnentitled(InvalidReason.KeyNotOK, ProjectInfo.captionInstance);
                return;
            }

            // When edition is true, the machine, build, key and bundle-expiry checks are skipped.
            // RenewFromServer uses this to fall back on the bundle it already holds when the
            // server sends nothing valid.
            if (edition == false)
            {
                // These checks do not return early, so several SetUnentitled calls can run in a
                // row. The last one decides InvalidReason, while MessageForUser keeps the first
                // message that was set.
                if (serverRenewableLicense.MachineSpecificID != StubLoader.ProductInfo.AllocateSolution)
                {
                    SetUnentitled(InvalidReason.MachineIDMismatch, ProjectInfo.captionInstance);
                }

                if (serverRenewableLicense.BuildVersion != StubLoader.NavigateCondition.AllocateSolution)
                {
                    SetUnentitled(InvalidReason.VersionMismatch, ProjectInfo.captionInstance);
                }

                if (serverRenewableLicense.LicenseKey != key)
                {
                    SetUnentitled(InvalidReason.KeyCodeMismatch, ProjectInfo.captionInstance);
                }

                if (serverRenewableLicense.CleanComponent == true)
                {
                    SetUnentitled(InvalidReason.BundleExpired, ProjectInfo.captionInstance);
                }

                // One or more of the checks above failed. The bundle is treated as needing a
                // server refresh rather than being refused for good.
                if (InvalidReason != default(InvalidReason))
                {
                    serverLicenseRequired = true;
                    return;
                }
            }

            // The stop-time check runs even when edition is true, so a fallback bundle past its
            // stop time is still refused.
            if (serverRenewableLicense.CloneFile == true)
            {
                SetUnentitled(InvalidReason.StopTimeExpired, serverRenewableLicense.Message);
                return;
            }

            //License is valid...now check dates
            if (serverRenewableLicense.IsSubscription)
            {
                if (serverRenewableLicense.RegisterTextFile)
                {
                    SetUnentitled(InvalidReason.SubscriptionExpired, serverRenewableLicense.Message);
                    return;
                }
            }
            else
            {
                bool maintenanceActive = true;
                // Maintenance is decided in this order. On iOS the maintenance flag must be set
                // and the build date must not be past maintenance. After that, the version
                // comparisons may settle it by the flag alone. Otherwise only the build date
                // compared with the maintenance expiry counts.
                if (StubLoader.ProductInfo.ProductOS == ProductOS.iOS)
                {
                    maintenanceActive = serverRenewableLicense.CloseDialog &&
                        !serverRenewableLicense.EnableDirectory(StubLoader.NavigateCondition.BuildDate);
                }
                else if (DiskSerializer.NavigateCondition(serverRenewableLicense.Version, StubLoader.NavigateCondition.Version))
                {
                    maintenanceActive = serverRenewableLicense.CloseDialog;
                }
                else if (PathSite.NavigateCondition(serverRenewableLicense.Version, StubLoader.NavigateCondition.Version) && serverRenewableLicense.CloseDialog)
                {
                    maintenanceActive = true;
                }
                else if (PartitionScope.NavigateCondition(serverRenewableLicense.Version, StubLoader.NavigateCondition.Version) && !serverRenewableLicense.CloseDialog)
                {
                    maintenanceActive = false;
                }
                else
                {
                    maintenanceActive = !serverRenewableLicense.EnableDirectory(StubLoader.NavigateCondition.BuildDate);
                }

                if (!maintenanceActive)
                {
                    SetUnentitled(InvalidReason.MaintenanceExpired, serverRenewableLicense.Message);
                    return;
                }
            }

            //only allow standard or professional
            if (serverRenewableLicense.Edition != LicenseStatusMode.Standard && serverRenewableLicense.Edition != LicenseStatusMode.Professional)
            {
                SetUnentitled(InvalidReason.EditionNotEntitled, StubToken.NavigateCondition(60933));
                return;
            }
            //All other checks passed; set to indicated edition
            SetEntitled(serverRenewableLicense.Edition);
        }

        /// <summary>
        /// Parses the provided key code and checks that it is valid as of the system current DateTime
        /// </summary>
        /// <param name="keyCode"></param>
        /// <param name="parsedKey"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static bool ToggleStore(string keyCode, out AssemblyManager parsedKey, out string message)
        {
            bool stat = true;
            message = string.Empty;
            AssemblyManager tk = AssemblyManager.RegisterTextFile(keyCode, false);
            if (!tk.NavigateCondition)
            {
                message = StubToken.NavigateCondition(61032);
                stat = false;
            }
            else if (tk.Product != AssemblyManager.ImageSite.uriPosition && tk.Product != AssemblyManager.ImageSite.variableHeader)
            {
                message = "This key is not valid for the current product.";
                stat = false;
            }
            else if (tk.RegisterPackage != null)
            {
                // A dated key has one day of grace after its date. For example, with a key date of
                // 10 March 00:00 UTC, the key still passes at 11 March 00:00 UTC (exactly 1.0
                // days) and fails one second later.
                if ((DateTime.UtcNow - (DateTime)tk.RegisterPackage).TotalDays > 1.0)
                {
                    message = "This key has expired. Current date is after " + ((DateTime)tk.RegisterPackage).ToString("dd-MMMM-yyyy");
                    stat = false;
                }
            }

            parsedKey = tk;
            return stat;
        }

        /// <summary>
        /// Content from a key code is employed to determine the effective mode for this license
        /// </summary>
        /// <param name="keycode"></param>
        /// <param name="email"></param>
        void ApplyKeyCode(AssemblyManager keycode, string email)
        {
            Source = EntitlementSource.KeyCode;
            LicenseKeyCode = keycode.FormattedKey;
            Username = email;

            // AttemptedMode is set before the validity checks, so a refused key still reports the
            // edition it asked for. An unknown product leaves AttemptedMode at its default, and
            // the WrongProduct check below catches that case.
            switch (keycode.Product)
            {
                case AssemblyManager.ImageSite.uriPosition:
                    AttemptedMode = LicenseStatusMode.Standard;
                    break;
                case AssemblyManager.ImageSite.variableHeader:
                    AttemptedMode = LicenseStatusMode.Professional;
                    break;
            }

            if (!keycode.NavigateCondition)
            {
                SetUnentitled(InvalidReason.InvalidKeyString, keycode.CloneFile);
                return;
            }
            if (keycode.AllocateSolution)
            {
                SetUnentitled(InvalidReason.ServerCheckRequired, ProjectInfo.captionInstance);
                return;
            }
            if (keycode.ExtractTemplate != null)
            {
                var cww = (DateTime)keycode.ExtractTemplate;
                // The maintenance date of the key is compared with the build date of the running
                // program, so newer builds can refuse a key that older builds accepted.
                if (cww < StubLoader.NavigateCondition.BuildDate)
                {
                    SetUnentitled(InvalidReason.KeyMaintenanceExpired, ProjectInfo.captionInstance);
                    return;
                }
            }
            if (keycode.RegisterPackage != null)
            {
                // Same one-day grace as in ToggleStore, measured against UtcNow.
                if ((DateTime.UtcNow - (DateTime)keycode.RegisterPackage).TotalDays > 1.0)
                {
                    SetUnentitled(InvalidReason.TempKeyExpired, ProjectInfo.captionInstance);
                    return;
                }
            }

            // This runs after the date checks, so an invalid or expired key reports that reason
            // rather than WrongProduct.
            if (AttemptedMode == default(LicenseStatusMode))
            {
                SetUnentitled(InvalidReason.WrongProduct, ProjectInfo.captionInstance);
                return;
            }

            SetEntitled(AttemptedMode);
        }

        /// <summary>
        /// Refresh the internal state of the instance from the latest server hosting service available
        /// </summary>
        public void RefreshFromServer()
        {
            if (serverRenewableLicense == null)
            {
                throw new System.Exception("Server Renewable license is not intialized.");
            }
            RenewFromServer(serverRenewableLicense, false);
        }

        /// <summary>
        /// Requests a fresh bundle from the server and applies the resulting license
        /// </summary>
        /// <param name="licenseBundle"></param>
        /// <param name="overuseOverride"></param>
        private async void RenewFromServer(ConnectionTable licenseBundle, bool overuseOverride)
        {
            var licenseKey = licenseBundle.LicenseKey;
            // The result is built on a separate instance and handed to the editor, so this
            // instance is never changed by the server reply.
            var dbc = new DatabaseScope(this.someEditor);

            // Both fields start at captionInstance. A non-null start value for error would be
            // recorded even when the server call succeeds.
            Exception error = AssemblyType.captionInstance;
            ConnectionTable serverBundle = ComponentList.captionInstance;
            try
            {
                serverBundle = await this.someEditor.DeleteActivity(licenseKey, Username, Email, licenseBundle != null ? licenseBundle.PrivacyMode : false, overuseOverride ? licenseBundle.OveruseOverride : ProjectInfo.captionInstance);
            }
            catch (Exception ex)
            {
                error = ex;
            }

            // Only a signed server reply replaces the bundle. Otherwise the old bundle is reloaded
            // with edition true, which skips the machine, version and key checks.
            if (serverBundle != null && serverBundle.ValidSignature)
            {
                dbc.LoadBundle(serverBundle, licenseKey, false, false);
            }
            else // NO VALID BUNDLE FROM THE SERVER
            {
                if (licenseBundle != null)
                    dbc.LoadBundle(licenseBundle, licenseBundle.LicenseKey, true, false);
                else
                    dbc.SetUnentitled(InvalidReason.InvalidSignature, serverBundle.Message);
            }

            // A failed server call is still recorded on the new instance even when the fallback
            // bundle entitles it. The caller can then show the error without losing access.
            if (error != null)
                dbc.UnregisterDrive(error); // WRAP IT UP

            this.someEditor.HideDatabase(dbc);
        }

        public void ContinueOveruse()
        {
            RenewFromServer(this.serverRenewableLicense, true);
        }
        /// <summary>
        /// Returns a formatted, human readable, string representation of all info presented by current license
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("License registered: " + (Registered == false ? "No" : "Yes"));
            sb.Append("License expiration: " + SolutionManagerBitmapScope.InsertToolbar(ExpirationDate));
            sb.Append("License Issue Date: " + SolutionManagerBitmapScope.InsertToolbar(IssueDate));
            sb.Append("License Install Date: " + SolutionManagerBitmapScope.InsertToolbar(InstallDate));
            sb.Append("Number of licenses: " + LicenseCount);
            sb.Append("Maintenance ends: " + SolutionManagerBitmapScope.InsertToolbar(MaintenanceGoodThrough));
            sb.Append("Key code: " + LicenseKeyCode);
            sb.Append("Username: " + Username);
            sb.Append("Prog version: " + ProgramVersion);
            return sb.ToString();
        }

        /// <summary>
        /// Indicates whether the effective license mode is among the allowed modes
        /// </summary>
        /// <returns></returns>
        public bool RegisterPackage()
        {
            // Entitled depends on EffectiveMode, which HideDatabase sets. Before that, the default
            // mode is checked against the allowed list.
            if (AllowedModes != null)
            {
                return AllowedModes.Contains(this.EffectiveMode);
            }
            return false;
        }

        /// <summary>
        /// Boolean flag indicating whether the license entitlement is already as the highest available based on the license mode attempted
        /// </summary>
        /// <returns></returns>
        public bool HideSymbol()
        {
            // A default mode on the editor means there is nothing to compare against, so this
            // reports false.
            if (this.someEditor.ExtractTemplate == default(LicenseStatusMode))
                return false;

            return (AttemptedMode != someEditor.ExtractTemplate);
        }

        /// <summary>
        /// updates the Exception property from the provided exception
        /// </summary>
        /// <param name="exception"></param>
        public void UnregisterDrive(Exception exception)
        {
            ExceptionBundle = new ExceptionBundle(exception);
        }

        /// <summary>
        /// Updates this object according to a ConnectionTable and asks the server when needed
        /// </summary>
        /// <param name="licenseBundle"></param>
        /// <param name="licenseKey"></param>
        /// <param name="edition"></param>
        /// <param name="serverCheck"></param>
        private void LoadBundle(ConnectionTable licenseBundle, string licenseKey, bool edition, bool serverCheck)
        {
            ApplyBundle(licenseBundle, licenseKey, edition);

            // A bundle that failed only in a way the server can fix is granted its edition for
            // now, with ServerCheckPending set. RenewFromServer is async void and is not awaited,
            // so its result arrives later through HideDatabase on the editor, and any exception it
            // throws is not seen by this caller.
            if (!Entitled && serverCheck)
            {
                if (serverLicenseRequired)
                {
                    SetEntitled(licenseBundle.Edition, true);
                    RenewFromServer(licenseBundle, false);
                }
            }
        }

        /// <summary>
        /// Modifies the current license object to be unentitled
        /// </summary>
        /// <param name="reason"></param>
        /// <param name="messageForUser"></param>
        void SetUnentitled(InvalidReason reason, string messageForUser = null)
        {
            // This unlocks and does not lock again, unlike SetEntitled, so a refused instance
            // stays open to changes.
            UnlockLicense();

            // A refusal always leaves Free as the entitled mode. For bundles and trials,
            // AttemptedMode keeps the edition that was asked for, so IsOK is false.
            EntitledMode = LicenseStatusMode.Free;

            if (Source == EntitlementSource.Bundle)
            {
                if (serverRenewableLicense != null)
                {
                    AttemptedMode = serverRenewableLicense.Edition;
                }
            }
            else if (Source == EntitlementSource.Trial)
            {
                AttemptedMode = LicenseStatusMode.Professional;
            }

            AllowedModes = DisposeToolbar(EntitledMode);

            InvalidReason = reason;
            // When no message is passed, a default message for the reason is used. An existing
            // MessageForUser is never overwritten, so the first message set is the one the user
            // sees.
            if (string.IsNullOrEmpty(messageForUser))
                messageForUser = DeleteActivity();
            if (!string.IsNullOrEmpty(messageForUser))
            {
                if (string.IsNullOrEmpty(this.MessageForUser))
                    this.MessageForUser = messageForUser;
            }
            ComputeProperties();
        }

        public string DeleteActivity()
        {
            switch (InvalidReason)
            {
                case InvalidReason.ServerCheckRequired:
                    return StubToken.NavigateCondition(61543);
                case InvalidReason.KeyMaintenanceExpired:
                    return StubToken.NavigateCondition(61638);
                case InvalidReason.TempKeyExpired:
                    return StubToken.NavigateCondition(61705);
                case InvalidReason.WrongProduct:
                    return StubToken.NavigateCondition(61766);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Modifies the current license object to be entitled
        /// </summary>
        /// <param name="avatarMode"></param>
        /// <param name="moreChecks"></param>
        void SetEntitled(LicenseStatusMode avatarMode, bool moreChecks = false)
        {
            UnlockLicense();

            AttemptedMode = avatarMode;
            EntitledMode = avatarMode;

            AllowedModes = DisposeToolbar(EntitledMode);

            InvalidReason = InvalidReason.None;

            // moreChecks marks a provisional grant that waits on a server reply.
            ServerCheckPending = moreChecks;
            ComputeProperties();
            // Locking last means later setters throw until UnlockLicense is called. HideDatabase
            // and PrintAddin unlock for that reason.
            LockLicense();
        }

        /// <summary>
        /// Sets the effective license mode for this instance
        /// </summary>
        /// <param name="mode"></param>
        public void HideDatabase(LicenseStatusMode mode)
        {
            UnlockLicense();

            EffectiveMode = mode;
            // A default mode means "use the attempted mode".
            if (EffectiveMode == default(LicenseStatusMode))
                EffectiveMode = AttemptedMode;
            if (RegisterPackage() == false)
            {
                // A Professional request not covered by the entitlement falls back to Standard
                // when Standard is allowed. It returns without setting an invalid reason, since
                // the fallback counts as success.
                if (EffectiveMode == LicenseStatusMode.Professional)
                {
                    if (AllowedModes.Contains(LicenseStatusMode.Standard))
                    {
                        EffectiveMode = LicenseStatusMode.Standard;
                        return;
                    }
                }
                // An earlier refusal reason is kept. EffectiveModeNotEntitled is used only when no
                // reason was set.
                if (InvalidReason == default(InvalidReason))
                    InvalidReason = InvalidReason.EffectiveModeNotEntitled;
            }
        }

        /// <summary>
        /// Returns a List of LicenseStatusMode objects allowed by the provided mode
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        public static List<LicenseStatusMode> DisposeToolbar(LicenseStatusMode mode)
        {
            // Each edition includes every lower one, for example Professional gives Professional,
            // Standard and Free. An unknown mode gives an empty list, so RegisterPackage and
            // Entitled are false.
            List<LicenseStatusMode> result = new List<LicenseStatusMode>();

            switch (mode)
            {
                case LicenseStatusMode.Professional:
                    result.Add(LicenseStatusMode.Professional);
                    result.Add(LicenseStatusMode.Standard);
                    result.Add(LicenseStatusMode.Free);
                    break;
                case LicenseStatusMode.Standard:
                    result.Add(LicenseStatusMode.Standard);
                    result.Add(LicenseStatusMode.Free);
                    break;
                case LicenseStatusMode.Free:
                    result.Add(LicenseStatusMode.Free);
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Updates the trial properties of this instance from the provided trial data
        /// </summary>
        /// <param name="captiontrial"></param>
        void ApplyTrial(ControlSet captiontrial)
        {
            Source = EntitlementSource.Trial;
            // A trial is active only when it has not expired. The same trial field fills both
            // DaysRunInTrial and TrialRunCount.
            ActiveTrial = captiontrial.RegisterPackage != true;
            TrialExpired = captiontrial.RegisterPackage;
            TrialDaysRemaining = captiontrial.CloneFile;
            DaysRunInTrial = captiontrial.ExtractTemplate;
            TrialExpirationDate = captiontrial.UpdateOutline;
            TrialRunCount = captiontrial.ExtractTemplate;
            InstallDate = captiontrial.NavigateCondition;
        }

        /// <summary>
        /// Applies this instance, with the effective mode provided as an argument, to the applicable content of the hosting product implementation
        /// </summary>
        /// <param name="effectiveMode"></param>
        public void Apply(LicenseStatusMode effectiveMode)
        {
            someEditor.ApplyLicense(ID, effectiveMode);
        }

        /// <summary>
        /// Sets the effective mode, stores the license state, marks this instance as applied and schedules the re-validation checks
        /// </summary>
        /// <param name="mode"></param>
        public void GenerateStub(LicenseStatusMode mode)
        {
            HideDatabase(mode);
            StoreState();

            Applied = true;
            LockLicense();


            // A refused or Free license clears every pending re-check, so no stale timers fire for
            // an earlier license.
            if (Entitled && this.EffectiveMode != LicenseStatusMode.Free)
            {
                ScheduleChecks();
            }
            else
            {
                someEditor.Scheduler.ExtractTemplate();
            }


        }

        public void IncreaseReference(LicenseStatusMode mode)
        {
            HideDatabase(mode);
            StoreState();
        }

        /// <summary>
        /// Transfers the license content to the stored license state
        /// </summary>
        void StoreState()
        {
            IconService rlc = someEditor.RegisterTextFile;

            rlc.uriPosition = LicenseKeyCode;
            rlc.variableHeader = Username;
            rlc.childUserData = Email;

            // Only a signed bundle is stored, so a bad bundle is not read back on the next start.
            if (serverRenewableLicense != null && serverRenewableLicense.ValidSignature)
            {
                rlc.akw = serverRenewableLicense.OriginalSerializedBundle;
            }
            else
            {
                rlc.akw = string.Empty;
            }

            rlc.akx = EffectiveMode;
        }

        #region Registry Debugging

        /// <summary>
        /// For debugging the licensing objects from within the managed client registry
        /// </summary>
        public string[] DebugInfo
        {
            get { return AllocateSolution(); }
            set { }
        }

        /// <summary>
        /// For debugging the licensing objects from within the managed client registry
        /// </summary>
        public string[] AllocateSolution(bool displayBundle = true, bool includeKey = true)
        {
            List<string> result = new List<string>();

            var interm = String.Format(StubToken.NavigateCondition(61821), StubTree.CloseDialog(this), StubTree.CloseDialog(this), Source, InvalidReason);

            if (includeKey)
            {
                interm = interm + StubToken.NavigateCondition(61936) + LicenseKeyCode;
            }

            result.Add(interm);

            if (Source == EntitlementSource.Trial)
            {
                result.Add(string.Format(StubToken.NavigateCondition(61955), (object)SolutionManagerBitmapScope.PrintAddin(TrialExpirationDate), DaysRunInTrial, SolutionManagerBitmapScope.PrintAddin(InstallDate)));
            }

            if (displayBundle && serverRenewableLicense != null)
            {
                result.Add(StubToken.NavigateCondition(62010) + serverRenewableLicense.NavigateCondition());
            }

            return result.ToArray();
        }

        public string[] CloseStream()
        {
            return AllocateSolution(false, false);
        }
        #endregion

        /// <summary>
        /// Sets the "computed" properties of this instance, according to the Enum objects documented for this class
        /// </summary>
        void ComputeProperties()
        {
            // Set maintenance date
            DateTime goodThrough = default(DateTime);
            MaintenanceGoodThrough = goodThrough;

            this.SubscriptionStatus = SubscriptionStatus.Terminated;

            if (Source == EntitlementSource.Bundle)
            {
                LicenseKeyCode = serverRenewableLicense.LicenseKey;
                Username = serverRenewableLicense.RegisterPackage(StubToken.NavigateCondition(62035));
                Email = serverRenewableLicense.Email;
                // Perpetual bundles report maintenance in local time. Key codes below report the
                // raw key date.
                if (serverRenewableLicense.IsSubscription == false)
                {
                    goodThrough = serverRenewableLicense.MaintenanceExpiration;
                    MaintenanceGoodThrough = goodThrough.ToLocalTime();
                }
                else if (serverRenewableLicense.PrintAddin)
                {
                    // A cancelled or unknown subscription, or an editor that reports false, counts
                    // as terminated. Any other subscription counts as expired because the server
                    // could not be reached.
                    if (serverRenewableLicense.SubscriptionStatus == SubscriptionStatus.Cancelled
                        || serverRenewableLicense.SubscriptionStatus == default(SubscriptionStatus) || !this.someEditor.RegisterPackage)
                    {
                        SubscriptionStatus = SubscriptionStatus.Terminated;
                    }
                    else
                    {
                        SubscriptionStatus = SubscriptionStatus.ExpiredNoServer;
                    }
                }
                else
                {
                    SubscriptionStatus = serverRenewableLicense.SubscriptionStatus;
                }
            }
            else if (Source == EntitlementSource.KeyCode)
            {
                AssemblyManager lk = AssemblyManager.RegisterTextFile(LicenseKeyCode, false);
                if (lk.ExtractTemplate != null)
                {
                    MaintenanceGoodThrough = (DateTime)lk.ExtractTemplate;
                }
            }

            // A missing user name falls back to the stored name, then to the machine name, so
            // Username is never empty after this. Email has no such last fallback.
            if (string.IsNullOrEmpty(this.Username))
            {
                this.Username = this.someEditor.RegisterTextFile.variableHeader;
                if (string.IsNullOrEmpty(this.Username))
                {
                    this.Username = System.Environment.MachineName;
                }
            }
            if (string.IsNullOrEmpty(this.Email))
            {
                Email = this.someEditor.RegisterTextFile.childUserData;
            }
        }

        /// <summary>
        /// Calls the like extension method to check for free mode applicability
        /// </summary>
        /// <returns></returns>
        public bool IsFreeMode()
        {
            return StubTree.NavigateCondition((ILicense)this);
        }

        /// <summary>
        /// Calls the like extension method to check for standard mode applicability
        /// </summary>
        /// <returns></returns>
        public bool IsStdMode()
        {
            return StubTree.AllocateSolution(this);
        }

        /// <summary>
        /// Calls the like extension method to check for professional mode applicability
        /// </summary>
        /// <returns></returns>
        public bool IsProMode()
        {
            return StubTree.UpdateOutline(this);
        }

        public bool IsCloudConnectEnabled()
        {
            return StubTree.RegisterPackage(this);
        }

        /// <summary>
        /// Calls the like extension method to check for maintenance mode applicability
        /// </summary>
        /// <returns></returns>
        public bool IsMaintenanceActive()
        {
            return StubTree.ExtractTemplate(this);
        }

        public void Dispose()
        {
        }

        private void OnSubscriptionRenewal()
        {
            this.Revalidate();
        }

        private void OnStoreRenewal()
        {
            this.Revalidate();
        }
    }
}
