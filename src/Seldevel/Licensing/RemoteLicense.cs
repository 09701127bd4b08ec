using CoreLib;
using Seldevel.ExceptionManagement;

using System;
using System.Collections.Generic;
using System.Linq;
using Remoting;

namespace Seldevel.Licensing
{
    /// <summary>
    /// Read-only snapshot of a license. Most setters are blocked once LockLicense has run.
    /// </summary>
    [ConstructClass(ConstructType.MachineIdentifier)]
    public class RemoteLicense : ILicense, IDisposable
    {
        private ILicenseService proxy;     // used to send commands back to the server
                                           // via ILicense interface
        // used to lock the license properties
        Boolean _locked = false;

        /// <summary>
        /// Constructs the _service Proxy.
        /// </summary>
        public RemoteLicense() { }

        /// <summary>
        /// Constructs the _service Proxy.
        /// </summary>
        /// <param name="license">The license.</param>
        public RemoteLicense(DatabaseScope license)
        {
            // Every copied property is assigned here, before LockLicense. Guarded setters throw
            // once the object is locked, so this copy must precede the lock.
            AllowedModes = license.AllowedModes;
            EffectiveMode = license.EffectiveMode;
            Applied = license.Applied;
            AttemptedMode = license.AttemptedMode;
            BuildDate = license.BuildDate;
            CanContinueOveruse = license.CanContinueOveruse;
            DaysRunInTrial = license.DaysRunInTrial;
            EntitledMode = license.EntitledMode;
            ExceptionBundle = license.ExceptionBundle;
            ExpirationDate = license.ExpirationDate;
            ID = license.ID;
            InstallDate = license.InstallDate;
            InvalidReason = license.InvalidReason;
            IsSubscription = license.IsSubscription;
            IssueDate = license.IssueDate;
            LicenseCount = license.LicenseCount;
            LicenseKeyCode = license.LicenseKeyCode;
            MachineID = license.MachineID;
            MaintenanceGoodThrough = license.MaintenanceGoodThrough;
            MaintenanceMessage = license.MaintenanceMessage;
            MaintenanceURL = license.MaintenanceURL;
            MessageForUser = license.MessageForUser;
            OveruseMessage = license.OveruseMessage;
            OveruseOverrideKey = license.OveruseOverrideKey;
            ProgramVersion = license.ProgramVersion;
            ServerCheckPending = license.ServerCheckPending;
            SimulatorEnabled = license.SimulatorEnabled;
            Source = license.Source;
            SubscriptionNeedsServerCheck = license.SubscriptionNeedsServerCheck;
            SubscriptionRenewalDate = license.SubscriptionRenewalDate;
            SubscriptionStatus = license.SubscriptionStatus;
            ActiveTrial = license.ActiveTrial;
            TrialDaysRemaining = license.TrialDaysRemaining;
            TrialExpirationDate = license.TrialExpirationDate;
            StopDate = license.StopDate;
            TrialExpired = license.TrialExpired;
            TrialRunCount = license.TrialRunCount;
            Username = license.Username;
            // The DebugInfo setter clones its input, so a null DebugInfo on the source throws
            // NullReferenceException during construction.
            DebugInfo = license.DebugInfo;

            // we don't create a proxy, we built this license from the proxy (copy values above from the license to this object)
            // The proxy will not allow property setting after this (locked License).
            LockLicense();
        }

        /// <summary>
        /// Locks the license meaning it can no longer be modified.
        /// </summary>
        public void LockLicense()
        {
            // One-way from outside: the only way back is the private unlock method.
            _locked = true;
        }

        /// <summary>
        /// Unlocks the license so its properties can be set again.
        /// </summary>
        private void NavigateCondition()
        {
            _locked = false;
        }

        /// <summary>
        /// Check the lock variable and throw the exception if it is locked.
        /// </summary>
        /// <exception cref="System.Exception"></exception>
        private void UpdateOutline()
        {
            // Called at the start of guarded setters. Setters that skip this call, such as
            // LicenseCount and ServerCheckPending, remain writable after locking.
            if (_locked)
            {
                // writing to a locked / read-only object
                throw new Exception(StubToken.NavigateCondition(60334));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the license Registered is Registered.
        /// </summary>
        /// <remarks>
        /// A registered copy of the software got its entitlement from a bundle or a key code.
        /// </remarks>
        public Boolean Registered { get { return (Source == EntitlementSource.Bundle || Source == EntitlementSource.KeyCode); } }

        /// <summary>
        /// Gets a value indicating whether the license is Entitled.
        /// </summary>
        /// <remarks>
        /// Is Entitled determines if the effective mode is one of the allowed modes.
        /// </remarks>
        public Boolean Entitled
        {
            // Computed on each read from AllowedModes and EffectiveMode, never stored.
            get { return RegisterPackage(); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the license is OK
        /// </summary>
        /// <remarks>
        /// Is OK returns true only if the attempted mode equals the entitled mode and the license is entitled.
        /// </remarks>
        public Boolean IsOK
        {
            // Both conditions must hold. An entitled license attempting a different mode is not
            // OK.
            get { return (AttemptedMode == EntitledMode && Entitled); }
        }

        Boolean _activeTrial;
        /// <summary>
        /// Gets or sets a value indicating whether a trial is active.
        /// </summary>
        /// <value><c>true</c> if a trial is active.</value>
        public Boolean ActiveTrial
        {
            get { return _activeTrial; }
            set
            {
                UpdateOutline();
                _activeTrial = value;
            }
        }

        List<LicenseStatusMode> _allowedModes;
        /// <summary>
        /// Gets or sets the allowed modes.
        /// </summary>
        /// <value>the allowed modes.</value>
        public List<LicenseStatusMode> AllowedModes
        {
            get { return _allowedModes; }
            // Not lock-guarded, and the list is stored by reference. Changes to the list after
            // construction change Entitled.
            set { _allowedModes = value; }
        }

        Boolean _applied;
        /// <summary>
        /// Gets or sets a value indicating whether the license was applied.
        /// </summary>
        /// <value><c>true</c> if the license was applied.</value>
        public Boolean Applied
        {
            get { return _applied; }
            set
            {
                UpdateOutline();
                _applied = value;
            }
        }

        DateTime _buildDate;
        /// <summary>
        /// Gets or sets the build date.
        /// </summary>
        /// <value>The build date.</value>
        public DateTime BuildDate
        {
            get { return _buildDate; }
            set
            {
                UpdateOutline();
                _buildDate = value;
            }
        }

        Boolean _canContinueOveruse;
        /// <summary>
        /// Gets or sets a value indicating whether this instance can continue overuse.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can continue overuse; otherwise, <c>false</c>.
        /// </value>
        public Boolean CanContinueOveruse
        {
            get { return _canContinueOveruse; }
            // Writable even when locked.
            set { _canContinueOveruse = value; }
        }

        Int32 _daysRunInTrial;
        /// <summary>
        /// Gets or sets the days run in trial.
        /// </summary>
        /// <value>The days run in trial.</value>
        public Int32 DaysRunInTrial
        {
            get { return _daysRunInTrial; }
            set
            {
                UpdateOutline();
                _daysRunInTrial = value;
            }
        }

        LicenseStatusMode _entitledMode;
        /// <summary>
        /// Gets or sets the entitled mode.
        /// </summary>
        /// <value>The entitled mode.</value>
        public LicenseStatusMode EntitledMode
        {
            get { return _entitledMode; }
            set
            {
                UpdateOutline();
                _entitledMode = value;
            }
        }


        LicenseStatusMode _effectiveMode;
        /// <summary>
        /// Gets or sets the effective mode.
        /// </summary>
        /// <value>The effective mode.</value>
        public LicenseStatusMode EffectiveMode
        {
            get { return _effectiveMode; }
            set
            {
                UpdateOutline();
                _effectiveMode = value;
            }
        }


        LicenseStatusMode _attemptedMode;
        /// <summary>
        /// Gets or sets the attempted mode.
        /// </summary>
        /// <value>The attempted mode.</value>
        public LicenseStatusMode AttemptedMode
        {
            get { return _attemptedMode; }
            set
            {
                UpdateOutline();
                _attemptedMode = value;
            }
        }

        ExceptionBundle _exceptionBundle;
        /// <summary>
        /// Gets or sets the exception bundle.
        /// </summary>
        /// <value>The exception bundle.</value>
        public ExceptionBundle ExceptionBundle
        {
            get { return _exceptionBundle; }
            // Writable even when locked.
            set { _exceptionBundle = value; }
        }


        private DateTime _expirationDate;
        /// <summary>
        /// Gets or sets the expiration date.
        /// </summary>
        /// <value>The expiration date.</value>
        public DateTime ExpirationDate
        {
            get { return _expirationDate; }
            // Writable even when locked.
            set { _expirationDate = value; }
        }

        private DateTime? stopDate;
        /// <summary>
        /// Gets or sets the stopping date.
        /// </summary>
        /// <value>The stopping date.</value>
        public DateTime? StopDate
        {
            get { return stopDate; }
            set
            {
                UpdateOutline();
                stopDate = value;
            }
        }

        String _id;
        /// <summary>
        /// Gets or sets the ID of the license.
        /// </summary>
        /// <value>The ID.</value>
        public String ID
        {
            get { return _id; }
            set
            {
                UpdateOutline();
                _id = value;
            }
        }


        DateTime _installDate;
        /// <summary>
        /// Gets or sets the install date.
        /// </summary>
        /// <value>The install date.</value>
        public DateTime InstallDate
        {
            get { return _installDate; }
            set
            {
                UpdateOutline();
                _installDate = value;
            }
        }


        InvalidReason _invalidReason;
        /// <summary>
        /// Gets or sets the invalid reason.
        /// </summary>
        /// <value>The invalid reason.</value>
        public InvalidReason InvalidReason
        {
            get { return _invalidReason; }
            set
            {
                UpdateOutline();
                _invalidReason = value;
            }
        }


        Boolean _isSubscription;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is subscription.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is subscription; otherwise, <c>false</c>.
        /// </value>
        public Boolean IsSubscription
        {
            get { return _isSubscription; }
            set
            {
                UpdateOutline();
                _isSubscription = value;
            }
        }

        private DateTime _issueDate;
        /// <summary>
        /// Gets or sets the issue date.
        /// </summary>
        /// <value>The issue date.</value>
        public DateTime IssueDate
        {
            get { return _issueDate; }
            // Writable even when locked.
            set { _issueDate = value; }
        }


        private Int32 _licenseCount = 0;
        /// <summary>
        /// Gets or sets the license count.
        /// </summary>
        /// <value>The license count.</value>
        public Int32 LicenseCount
        {
            get { return _licenseCount; }
            // Writable even when locked. Zero by default.
            set { _licenseCount = value; }
        }


        /// <summary>
        /// Gets the license count as a string.
        /// </summary>
        /// <value>The license count string.</value>
        public String LicenseCountString { get { return LicenseCount.ToString(); } }


        String _licenseKeyCode;
        /// <summary>
        /// Gets or sets the license key code.
        /// </summary>
        /// <value>The license key code.</value>
        public String LicenseKeyCode
        {
            get { return _licenseKeyCode; }
            set
            {
                UpdateOutline();
                _licenseKeyCode = value;
            }
        }


        String _machineID;
        /// <summary>
        /// Gets or sets the machine ID.
        /// </summary>
        /// <value>The machine ID.</value>
        public String MachineID
        {
            get { return _machineID; }
            set
            {
                UpdateOutline();
                _machineID = value;
            }
        }

        DateTime _maintenanceGoodThrough;
        /// <summary>
        /// Gets or sets the maintenance good through date.
        /// </summary>
        /// <value>The maintenance good through date.</value>
        public DateTime MaintenanceGoodThrough
        {
            get { return _maintenanceGoodThrough; }
            set
            {
                UpdateOutline();
                _maintenanceGoodThrough = value;
            }
        }


        private String _maintenanceMessage;
        /// <summary>
        /// Gets or sets the maintenance message.
        /// </summary>
        /// <value>The maintenance message.</value>
        public String MaintenanceMessage
        {
            get { return _maintenanceMessage; }
            set { _maintenanceMessage = value; }
        }


        private String _maintenanceURL;
        /// <summary>
        /// Gets or sets the maintenance URL.
        /// </summary>
        /// <value>The maintenance URL.</value>
        public String MaintenanceURL
        {
            get { return _maintenanceURL; }
            set { _maintenanceURL = value; }
        }


        String _messageForUser;
        /// <summary>
        /// Gets or sets the message for user.
        /// </summary>
        /// <value>The message for user.</value>
        public String MessageForUser
        {
            get { return _messageForUser; }
            set
            {
                UpdateOutline();
                _messageForUser = value;
            }
        }


        String _overuseMessage;
        /// <summary>
        /// Gets or sets the overuse message.
        /// </summary>
        /// <value>The overuse message.</value>
        public String OveruseMessage
        {
            get { return _overuseMessage; }
            set { _overuseMessage = value; }
        }


        String _overuseOverrideKey;
        /// <summary>
        /// If set matches the OveruseOverride flag.
        /// </summary>
        /// <value>The overuse override key.</value>
        public String OveruseOverrideKey
        {
            get { return _overuseOverrideKey; }
            set { _overuseOverrideKey = value; }
        }


        String _programVersion;
        /// <summary>
        /// Gets or sets the program version.
        /// </summary>
        /// <value>The program version.</value>
        public String ProgramVersion
        {
            get { return _programVersion; }
            set
            {
                UpdateOutline();
                _programVersion = value;
            }
        }


        Boolean _serverCheckPending;
        /// <summary>
        /// Gets or sets a value indicating whether [server check pending].
        /// </summary>
        /// <value>
        /// <c>true</c> if [server check pending]; otherwise, <c>false</c>.
        /// </value>
        public Boolean ServerCheckPending
        {
            get { return _serverCheckPending; }
            // Writable even when locked, as are the other unguarded properties nearby.
            set { _serverCheckPending = value; }
        }


        Boolean _simulatorEnabled;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is program simulator enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is program simulator enabled; otherwise, <c>false</c>.
        /// </value>
        public Boolean SimulatorEnabled
        {
            get { return _simulatorEnabled; }
            set { _simulatorEnabled = value; }
        }


        EntitlementSource _source;
        /// <summary>
        /// Gets or sets the license source.
        /// </summary>
        /// <value>The source.</value>
        public EntitlementSource Source
        {
            get { return _source; }
            set
            {
                UpdateOutline();
                _source = value;
            }
        }


        Boolean _subscriptionNeedsServerCheck;
        /// <summary>
        /// Gets or sets a value indicating whether [subscription needs server check].
        /// </summary>
        /// <value>
        /// <c>true</c> if [subscription needs server check]; otherwise, <c>false</c>.
        /// </value>
        public Boolean SubscriptionNeedsServerCheck
        {
            get { return _subscriptionNeedsServerCheck; }
            set { _subscriptionNeedsServerCheck = value; }
        }


        DateTime _subscriptionRenewalDate;
        /// <summary>
        /// Gets or sets the subscription renewal date.
        /// </summary>
        /// <value>The subscription renewal date.</value>
        public DateTime SubscriptionRenewalDate
        {
            get { return _subscriptionRenewalDate; }
            set { _subscriptionRenewalDate = value; }
        }


        SubscriptionStatus _subscriptionStatus;
        /// <summary>
        /// Gets or sets the subscription status.
        /// </summary>
        /// <value>The subscription status.</value>
        public SubscriptionStatus SubscriptionStatus 
        {
            get { return _subscriptionStatus; }
            set { _subscriptionStatus = value; }
        }


        Int32 _trialDaysRemaining;
        /// <summary>
        /// Gets or sets the trial days remaining.
        /// </summary>
        /// <value>The trial days remaining.</value>
        public Int32 TrialDaysRemaining
        {
            get { return _trialDaysRemaining; }
            set
            {
                UpdateOutline();
                _trialDaysRemaining = value;
            }
        }

        /// <summary>
        /// The copying constructor does not assign Email, so after construction it keeps its
        /// default null.
        /// </summary>
        String _email;
        /// <summary>
        /// Gets or sets the email on file for the account.
        /// </summary>
        /// <value>The email.</value>
        public String Email
        {
            get { return _email; }
            set
            {
                UpdateOutline();
                _email = value;
            }
        }


        DateTime _trialExpirationDate;
        /// <summary>
        /// Gets or sets the trial expiration date.
        /// </summary>
        /// <value>The trial expiration date.</value>
        public DateTime TrialExpirationDate
        {
            get { return _trialExpirationDate; }
            set
            {
                UpdateOutline();
                _trialExpirationDate = value;
            }
        }


        Boolean _trialExpired;
        /// <summary>
        /// Gets or sets a value indicating whether [trial expired].
        /// </summary>
        /// <value>
        /// <c>true</c> if [trial expired]; otherwise, <c>false</c>.
        /// </value>
        public Boolean TrialExpired
        {
            get { return _trialExpired; }
            set
            {
                UpdateOutline();
                _trialExpired = value;
            }
        }


        private Int32 _trialRunCount;
        /// <summary>
        /// Gets or sets the trial run count.
        /// </summary>
        /// <value>The trial run count.</value>
        public Int32 TrialRunCount
        {
            get { return _trialRunCount; }
            set
            {
                UpdateOutline();
                _trialRunCount = value;
            }
        }

        string _username;
        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        /// <value>The username.</value>
        public string Username
        {
            get { return _username; }
            set
            {
                this.UpdateOutline();
                _username = value;
            }
        }

        /// <summary>
        /// Add applies license to this instance.
        /// </summary>
        /// <param name="effectiveMode">The mode.</param>
        public void Apply(LicenseStatusMode effectiveMode)
        {
            // Forwards to the service set by ExtractTemplate. Without that call the field is null
            // and this call throws NullReferenceException.
            this.proxy.ApplyLicense(this.ID, effectiveMode);
        }

        /// <summary>
        /// Continues the overuse.
        /// </summary>
        public void ContinueOveruse()
        {
            this.proxy.ContinueOveruse(this.ID);
        }

        /// <summary>
        /// Gets the debug info.
        /// </summary>
        /// <param name="info">license.</param>
        public String[] AllocateSolution(Boolean info = true)
        {
            // The flag has no effect; the stored array is returned as is.
            return DebugInfo;
        }

        string[] _DebugInfo;
        /// <summary>
        /// Gets or sets the debug info.
        /// </summary>
        /// <value>The debug info.</value>
        public string[] DebugInfo
        {
            get { return _DebugInfo; }
            // Not lock-guarded. The input is cloned before conversion, so later changes to the
            // caller's array do not reach the stored value. A null value throws
            // NullReferenceException.
            set
            {
                this._DebugInfo = PartitionConverter.NavigateCondition(value.Clone());
            }
        }


        /// <summary>
        /// Server request by the flag name as a Boolean value.
        /// </summary>
        /// <param name="FlagName">Name of the flag.</param>
        /// <returns></returns>
        public Boolean HasServerFlag(String FlagName)
        {
            throw new InvalidOperationException();
        }


        /// <summary>
        /// Server request by the flag name as a string value.
        /// </summary>
        /// <param name="ParamName">Name of the param.</param>
        /// <returns></returns>
        public String ServerValue(String ParamName)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Refreshes from server.
        /// </summary>
        public void RefreshFromServer()
        {
            this.proxy.RefreshFromServer(ID);
        }

        /// <summary>
        /// Determines whether [this instance] [is entitled].
        /// </summary>
        /// <returns><c>true</c> if [this instance] [is entitled] otherwise, <c>false</c>.</returns>
        public Boolean RegisterPackage()
        {
            // A null list means no mode is allowed, so Entitled is false.
            if (AllowedModes != null)
                return AllowedModes.Contains(EffectiveMode);

            return false;
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Sets the license service.
        /// </summary>
        /// <param name="licenseService">The license service.</param>
        public void ExtractTemplate(ILicenseService licenseService)
        {
            // Must be called before Apply, ContinueOveruse or RefreshFromServer, all of which go
            // through this field.
            proxy = licenseService;
        }


        /// <summary>
        /// Determines whether this instance is a free license.
        /// </summary>
        /// <returns><c>true</c> if this instance is a free license; otherwise, <c>false</c>.</returns>
        public Boolean IsFreeMode()
        {
            // The cast to ILicense selects the static overload rather than the extension methods
            // on modes.
            return StubTree.NavigateCondition((ILicense)this);
        }

        /// <summary>
        /// Determines whether this instance is a Standard license.
        /// </summary>
        /// <returns><c>true</c> if this instance is a Standard license; otherwise, <c>false</c>.</returns>
        public Boolean IsStdMode()
        {
            return StubTree.AllocateSolution(this);
        }

        /// <summary>
        /// Determines whether this instance is a Pro license.
        /// </summary>
        /// <returns><c>true</c> if this instance is a Pro license; otherwise, <c>false</c>.</returns>
        public Boolean IsProMode()
        {
            return StubTree.UpdateOutline(this);
        }

        /// <summary>
        /// Determines whether this instance [cloud connect enabled].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is cloud connect enabled; otherwise, <c>false</c>.
        /// </returns>
        public Boolean IsCloudConnectEnabled()
        {
            // Standard or Professional with active maintenance or a subscription. See
            // StubTree.RegisterPackage.
            return StubTree.RegisterPackage(this);
        }

        /// <summary>
        /// Determines whether this instance is maintenance active.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the maintenance good through date has not passed or the license is a subscription; otherwise, <c>false</c>.
        /// </returns>
        public Boolean IsMaintenanceActive()
        {
            return StubTree.ExtractTemplate(this);
        }

        // Tack an implicit conversion from DatabaseScope, for ease of use in code
        // e.g. RemoteLicense remote = database;

        /// <summary>
        /// Performs an implicit conversion from <see cref="DatabaseScope"/> to <see cref="RemoteLicense"/>.
        /// </summary>
        /// <param name="license">The license.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator RemoteLicense(DatabaseScope license)
        {
            // Each conversion builds a new, already locked snapshot.
            return new RemoteLicense(license);
        }

        /// <summary>
        /// Performs an implicit conversion from <see cref="RemoteLicense"/> to <see cref="DatabaseScope"/>.
        /// </summary>
        /// <param name="license">The license.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator DatabaseScope(RemoteLicense license)
        {
            return null;
        }

    }
}
