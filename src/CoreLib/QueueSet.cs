namespace CoreLib
{
    using System;
    using System.Net;

    using Seldevel.Controller;
    using Seldevel.Persistence;

    /// <summary>View model for a session snapshot.</summary>
    [Remoting.ConstructClass(Remoting.ConstructType.Seldevel)]
    public class QueueSet : ISessionSnapshot
    {
        /// <summary>
        /// Every backing field keeps its type default (0, null, false, DateTime.MinValue) until it
        /// is set, because the parameterless constructor assigns nothing.
        /// </summary>
        private long dbId;
        private string sessionId;
        private DateTime startTime;
        private DateTime endTime;
        private IPAddress targetIp;
        private SessionPersistenceMode persistenceMode;
        private DynamicDnsMode dynamicDnsMode;
        private string sentinelId;
        private string magnetoId;
        private long hubSessionId;
        private long hubSentinelId;
        private CollectorMode collectorMode;
        private int adHocLoadCycles;
        private long sampleCount;
        /// <summary>
        /// hasSamples is never derived from sampleCount. Neither constructor sets it, so it stays
        /// false until HasSamples is assigned.
        /// </summary>
        private bool hasSamples;
        private string targetDescription;
        private string originalTarget;
        private SessionState state;

        /// <summary>Initialize a new instance of the <see cref="QueueSet" /> class.</summary>
        public QueueSet()
        {
        }

        /// <summary>Initialize a new instance of the <see cref="QueueSet" /> class.</summary>
        /// <param name="dbId">The database identifier.</param>
        /// <param name="sessionId">The session identifier.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        /// <param name="originalTarget">The original target.</param>
        /// <param name="targetDescription">The target description.</param>
        /// <param name="targetIp">The target IP.</param>
        /// <param name="persistenceMode">The packet persistence mode.</param>
        /// <param name="adHocLoadCycles">The ad-hoc load cycles.</param>
        /// <param name="sampleCount">The sample count.</param>
        /// <param name="dynamicDnsMode">The dynamic DNS mode.</param>
        /// <param name="magnetoId">The magneto identifier.</param>
        /// <param name="sentinelId">The sentinel identifier.</param>
        /// <param name="hubSentinelId">The hub sentinel identifier.</param>
        /// <param name="hubSessionId">The hub session identifier.</param>
        /// <param name="collectorMode">The collector mode.</param>
        /// <param name="state">The session state.</param>
        public QueueSet(long dbId, string sessionId, DateTime startTime, DateTime endTime, string originalTarget, string targetDescription, IPAddress targetIp, SessionPersistenceMode persistenceMode, int adHocLoadCycles, int sampleCount, DynamicDnsMode dynamicDnsMode, string magnetoId, string sentinelId, long hubSentinelId, long hubSessionId, CollectorMode collectorMode, SessionState state = SessionState.Unknown)
        {
            // Every value goes through its property setter, and state falls back to
            // SessionState.Unknown when the caller omits it.
            this.DbID = dbId;
            this.SessionID = sessionId;
            this.StartTime = startTime;
            this.EndTime = endTime;
            this.TargetDescription = targetDescription;
            this.OriginalTarget = originalTarget;
            this.TargetIP = targetIp;
            this.PersistenceMode = persistenceMode;
            this.AdHocLoadCycles = adHocLoadCycles;
            // The int argument widens to the long SampleCount, so values set through this
            // constructor stay within int range, at most 2,147,483,647.
            this.SampleCount = sampleCount;
            this.DynamicDnsMode = dynamicDnsMode;
            this.SentinelID = sentinelId;
            this.HubSentinelID = hubSentinelId;
            this.HubSessionID = hubSessionId;
            this.MagnetoID = magnetoId;
            this.CollectorMode = collectorMode;
            this.HubSessionID = hubSessionId;
            this.State = state;
        }

        /// <inheritdoc />
        public long DbID
        {
            get
            {
                return this.dbId;
            }

            set
            {
                this.dbId = value;
            }
        }

        /// <inheritdoc />
        public string SessionID
        {
            get
            {
                return this.sessionId;
            }

            set
            {
                this.sessionId = value;
            }
        }

        /// <inheritdoc />
        public DateTime StartTime
        {
            get
            {
                return this.startTime;
            }

            set
            {
                this.startTime = value;
            }
        }

        /// <inheritdoc />
        public DateTime EndTime
        {
            get
            {
                return this.endTime;
            }

            set
            {
                this.endTime = value;
            }
        }

        /// <inheritdoc />
        public IPAddress TargetIP
        {
            get
            {
                return this.targetIp;
            }

            set
            {
                this.targetIp = value;
            }
        }

        /// <inheritdoc />
        public SessionPersistenceMode PersistenceMode
        {
            get
            {
                return this.persistenceMode;
            }

            set
            {
                this.persistenceMode = value;
            }
        }

        /// <inheritdoc />
        public DynamicDnsMode DynamicDnsMode
        {
            get
            {
                return this.dynamicDnsMode;
            }

            set
            {
                this.dynamicDnsMode = value;
            }
        }

        /// <inheritdoc />
        public string SentinelID
        {
            get
            {
                return this.sentinelId;
            }

            set
            {
                this.sentinelId = value;
            }
        }

        /// <inheritdoc />
        public string MagnetoID
        {
            get
            {
                return this.magnetoId;
            }

            set
            {
                this.magnetoId = value;
            }
        }

        /// <inheritdoc />
        public long HubSessionID
        {
            get
            {
                return this.hubSessionId;
            }

            set
            {
                this.hubSessionId = value;
            }
        }

        /// <inheritdoc />
        public long HubSentinelID
        {
            get
            {
                return this.hubSentinelId;
            }

            set
            {
                this.hubSentinelId = value;
            }
        }

        /// <inheritdoc />
        public CollectorMode CollectorMode
        {
            get
            {
                return this.collectorMode;
            }

            set
            {
                this.collectorMode = value;
            }
        }

        /// <inheritdoc />
        public int AdHocLoadCycles
        {
            get
            {
                return this.adHocLoadCycles;
            }

            set
            {
                this.adHocLoadCycles = value;
            }
        }

        /// <inheritdoc />
        public long SampleCount
        {
            get
            {
                return this.sampleCount;
            }

            set
            {
                this.sampleCount = value;
            }
        }

        /// <inheritdoc />
        public bool HasSamples
        {
            get
            {
                return this.hasSamples;
            }

            set
            {
                this.hasSamples = value;
            }
        }

        /// <inheritdoc />
        public string TargetDescription
        {
            get
            {
                return this.targetDescription;
            }

            set
            {
                this.targetDescription = value;
            }
        }

        /// <inheritdoc />
        public string OriginalTarget
        {
            get
            {
                return this.originalTarget;
            }

            set
            {
                this.originalTarget = value;
            }
        }

        /// <inheritdoc />
        public string TargetName
        {
            get
            {
                // This is recomputed from TargetDescription on every read. Nothing is cached, so
                // the result follows later changes to TargetDescription.
                return ConfigProvider.RegisterTextFile(this.TargetDescription).UpdateOutline;
            }
        }

        /// <inheritdoc />
        public string DisplayName
        {
            get
            {
                // This has the same source as TargetName and differs only in which member of the
                // result is returned.
                return ConfigProvider.RegisterTextFile(this.TargetDescription).AllocateSolution;
            }
        }

        /// <inheritdoc />
        public SessionState State
        {
            get
            {
                return this.state;
            }

            set
            {
                this.state = value;
            }
        }

        /// <summary>Gets a display-friendly version of the session date and time.</summary>
        public string DisplayDate
        {
            get
            {
                // Patterns are taken from the UI culture, but ToString(string) renders separators
                // and names with the current culture, and the two cultures can differ.
                var cultureInfo = System.Globalization.CultureInfo.CurrentUICulture;
                // ToLocalTime treats an Unspecified kind as UTC and leaves a Local kind unchanged,
                // so stored values are expected to be UTC or Local.
                var localStartTime = this.StartTime.ToLocalTime();
                var localEndTime = this.EndTime.ToLocalTime();

                // The checks run from strictest to loosest and the first hit wins: full timestamps
                // first, then dates only, otherwise the long form. Both tests use the stored
                // values before local conversion.
                if (ToolboxService.NavigateCondition(this.StartTime, this.EndTime))
                {
                    // This passes one date and one time, so the looked-up format may use only {0}
                    // and {1}; a higher index makes string.Format throw FormatException.
                    return string.Format(CoreLib.StubToken.NavigateCondition(11644), localStartTime.ToString(cultureInfo.DateTimeFormat.ShortDatePattern), localStartTime.ToString(cultureInfo.DateTimeFormat.ShortTimePattern));
                }

                if (ToolboxService.NavigateCondition(this.StartTime.Date, this.EndTime.Date))
                {
                    // Start and end fall on the same day, so start date, start time and end time
                    // fill {0} to {2}.
                    return string.Format(CoreLib.StubToken.NavigateCondition(11659), localStartTime.ToString(cultureInfo.DateTimeFormat.ShortDatePattern), localStartTime.ToString(cultureInfo.DateTimeFormat.ShortTimePattern), localEndTime.ToString(cultureInfo.DateTimeFormat.ShortTimePattern));
                }

                // Start and end fall on different days, so all four values fill {0} to {3} and are
                // passed as an array.
                return string.Format(CoreLib.StubToken.NavigateCondition(11686), new object[] { localStartTime.ToString(cultureInfo.DateTimeFormat.ShortDatePattern), localStartTime.ToString(cultureInfo.DateTimeFormat.ShortTimePattern), localEndTime.ToString(cultureInfo.DateTimeFormat.ShortDatePattern), localEndTime.ToString(cultureInfo.DateTimeFormat.ShortTimePattern) });
            }
        }
    }
}
