/*
 * Holds a trace collector's settings as attributed properties, most with declared defaults, and
 * keeps the chosen packet generator's settings in two forms: PacketGenSettingsJSON, the stored
 * form, and a typed object built lazily from it on the first read of PacketGenSettings.
 * OnSerializing writes the typed object back into the JSON, and CopyFrom replaces the JSON and
 * drops the typed object so the next read rebuilds it.
 */
using MetaUI;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using Seldevel.Model;
using Seldevel.PacketGenerator;
using Seldevel.Settings;
using CoreLib;
using Seldevel.Common;

namespace Seldevel.Controller
{
    [MetaSettingOption(MemberInclusion.OptOut)]
    public class CollectorSettings : SettingsBase
    {
        /// <summary>
        /// Copies its arguments into the matching properties; AggregationBucketSize, PacketSize and
        /// the remaining properties are not set here.
        /// </summary>
        public CollectorSettings(string pingTypeID, TimeSpan traceInterval, byte maxHops, int maxTraceCount, TimeSpan timeToRun, TimeSpan timeout, TimeSpan interHopDelay, string dataFolder, DateTime scheduleDatime, RepeatAt scheduleRepeat)
        {
            PingTypeID = pingTypeID;
            TraceInterval = traceInterval;
            MaxHops = maxHops;
            MaxTraceCount = maxTraceCount;
            TimeToRun = timeToRun;
            Timeout = timeout;
            InterHopDelay = interHopDelay;
            DataFolder = dataFolder;
        }

        public CollectorSettings() { }

        [Setting]
        public string PingTypeID { get; set; }

        [Setting(typeof(TimeSpan), "0:00:05:00.0")]
        public TimeSpan AggregationBucketSize { get; set; }

        /// <summary>
        /// Marked CanCopy = false; CopyFrom assigns it from the source only inside its _firstCopy
        /// branch.
        /// </summary>
        [Setting(typeof(TimeSpan), "0:00:00:02.5", CanCopy = false)]
        public TimeSpan TraceInterval { get; set; }

        [Setting((byte)35, hasDefaultValue: true)]
        public byte MaxHops { get; set; }

        [Setting(0, hasDefaultValue: true)]
        public int MaxTraceCount { get; set; }

        [Setting(typeof(TimeSpan), "0:00:00:00.0")]
        public TimeSpan TimeToRun { get; set; }

        [Setting(typeof(TimeSpan), "0:00:00:03.0")]
        public TimeSpan Timeout { get; set; }

        [Setting(typeof(TimeSpan), "0:00:00:00.00")]
        public TimeSpan InterHopDelay { get; set; }

        [Setting]
        public string DataFolder { get; set; }

        [Setting(56, hasDefaultValue: true)]
        public int PacketSize { get; set; }

        private IPacketGeneratorSettings _packetGenSettings;
        public IPacketGeneratorSettings PacketGenSettings
        {
            get
            {
                if( _packetGenSettings == null )
                {
                    this.InitPacketGenSettings();
                }
                return _packetGenSettings;
            }
            set { _packetGenSettings = value; }
        }

        /// <summary>
        /// Picks a packet generator. With no PingTypeID it takes the first entry of
        /// BitmapProvider.PacketGenerators and records that entry's ID. Otherwise it takes the
        /// first entry matched by ConditionDictionary.NavigateCondition, or falls back to the first
        /// entry when none matches.
        /// </summary>
        private void InitPacketGenSettings()
        {
            PacketGenInfo pak = null;
            if( String.IsNullOrEmpty( this.PingTypeID ) )
            {
                pak = BitmapProvider.PacketGenerators[0];
                this.PingTypeID = pak.ID;
            }
            else
            {
                pak = BitmapProvider.PacketGenerators.FirstOrDefault( i => ConditionDictionary.NavigateCondition( i.ID, this.PingTypeID ) );
            }
            if( pak == null )
            {
                pak = BitmapProvider.PacketGenerators.First();
            }

            // pgSettings gives the target type and the default JSON, which is used only when
            // PacketGenSettingsJSON is null. The typed settings are always deserialized from the
            // JSON, so stored values win over the generator's defaults.
            var pgSettings = pak.CreateSettings( pak );
            if( this.PacketGenSettingsJSON == null )
            {
                this.PacketGenSettingsJSON = Outline.NavigateCondition( pgSettings ).SerializeAsJObject();
            }
            this._packetGenSettings = EmulatorResolver.NavigateCondition( Deserialize( this.PacketGenSettingsJSON, pgSettings.GetType() ) );
        }

        [MetaSettingIgnore]
        [Setting]
        public JObject PacketGenSettingsJSON { get; set; }

        [Setting(true, hasDefaultValue: true)]
        public bool AllowPacketFragmentation { get; set; }

        [Setting]
        public string NetworkInterface { get; set; }

        [Setting]
        public bool FinalHopOnly { get; set; }

        [Setting]
        public byte TosDSCPHeaderByte { get; set; }

        [Setting(-1, hasDefaultValue: true)]
        public int StartingHop { get; set; }

        [Setting]
        public bool UseNonThreadingNameLookups { get; set; }

        [Setting(100, hasDefaultValue: true)]
        public int MaxConcurrentRequests { get; set; }

        [Setting(AdvancedCargo.Default, hasDefaultValue: true)]
        public AdvancedCargo AdvCargo { get; set; }

        [Setting]
        public string AdvCargoValue { get; set; }

        [Setting]
        public string AdvCargoFilePath { get; set; }

        /// <summary>
        /// In Default mode this returns MenuEditor.NavigateCondition(0); in any other mode it
        /// returns AdvCargoValue as UTF-8, so "ab" gives the bytes 0x61 0x62.
        /// </summary>
        [MetaSettingIgnore]
        public byte[] GetCargoValue()
        {
            if( this.AdvCargo == AdvancedCargo.Default )
            {
                return MenuEditor.NavigateCondition( 0 );
            }
            return Encoding.UTF8.GetBytes( AdvCargoValue );
        }

        public string ConfigurationID { get; set; }

        /// <summary>
        /// When true, the next CopyFrom also copies TraceInterval and then clears this flag.
        /// </summary>
        private bool _firstCopy;

        /// <summary>
        /// TraceInterval, Timeout and InterHopDelay are passed as total milliseconds, so a 2.5 s
        /// interval becomes 2500 before formatting, while TimeToRun is passed as a TimeSpan.
        /// </summary>
        public string[] ToText()
        {
            var list = new List<string>() {
                String.Format(StubToken.NavigateCondition(83502), this.PingTypeID)
            };
            list.Add(String.Format(StubToken.NavigateCondition(83529), this.TraceInterval.TotalMilliseconds.ToString(StubToken.NavigateCondition(83572))));
            list.Add(String.Format(StubToken.NavigateCondition(83575), this.MaxHops));
            list.Add(String.Format(StubToken.NavigateCondition(83600), this.MaxTraceCount.ToString(StubToken.NavigateCondition(83572))));
            list.Add(String.Format(StubToken.NavigateCondition(83637), this.TimeToRun));
            list.Add(String.Format(StubToken.NavigateCondition(83666), this.Timeout.TotalMilliseconds.ToString(StubToken.NavigateCondition(83572))));
            list.Add(String.Format(StubToken.NavigateCondition(83697), this.InterHopDelay.TotalMilliseconds.ToString(StubToken.NavigateCondition(83572))));
            list.Add(String.Format(StubToken.NavigateCondition(83740), this.DataFolder));

            return list.ToArray();
        }

        /// <summary>
        /// Saves edits made through PacketGenSettings by refreshing the JSON from the typed object;
        /// if that object was never built, the stored JSON is kept unchanged.
        /// </summary>
        public override void OnSerializing()
        {
            if( this._packetGenSettings != null )
            {
                this.PacketGenSettingsJSON = ClientScope.NavigateCondition( this._packetGenSettings ).SerializeAsJObject();
            }
        }

        /// <summary>
        /// Takes the source's stored JSON if present, else its typed settings serialized, else an
        /// empty object. Clearing _packetGenSettings first makes the next PacketGenSettings read
        /// rebuild from the copied JSON.
        /// </summary>
        public override void CopyFrom( SettingsBase copyFrom )
        {
            var cs = BitmapSet.NavigateCondition( copyFrom );
            this._packetGenSettings = null;

            if( cs.PacketGenSettingsJSON != null )
            {
                this.PacketGenSettingsJSON = JObject.FromObject( cs.PacketGenSettingsJSON );
            }
            else if( cs.PacketGenSettings != null )
            {
                this.PacketGenSettingsJSON = ClientScope.NavigateCondition( cs.PacketGenSettings ).SerializeAsJObject();
            }
            else
            {
                this.PacketGenSettingsJSON = new JObject();
            }

            base.CopyFrom( copyFrom );

            if( _firstCopy )
            {
                this.TraceInterval = cs.TraceInterval;
                _firstCopy = false;
            }
        }
    }
}
