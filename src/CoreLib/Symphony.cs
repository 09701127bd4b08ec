/*
 * Maintains a registry of named host statistic definitions, along with the typed and scripted
 * definition objects that feed it. SolutionConverter stores every definition as a SymbolOptions
 * copy in a case-insensitive name dictionary. A shared counter numbers each insertion, setting
 * RelativePosition and, when enabled, StatDefID. Definitions whose names match the built-in stat
 * constants are also converted back into typed FormDictionary fields that are exposed as
 * properties. RegisterTextFile builds filtered copies linked to the root converter, and
 * EditorProvider computes a value by pushing other stats from a QueueManager into a Jint engine
 * and calling a script function.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Seldevel.Model;
using Seldevel.Controller;
using Remoting;
using Newtonsoft.Json.Linq;
using Jint.Native;
using Jint;

namespace CoreLib
{
    /// <summary>
    /// Encapsulates a list of IHostStatDefs
    /// </summary>
    public class SolutionConverter
    {
        /// <summary>
        /// Names of the built-in stats; UpdateOutline compares each incoming def name against
        /// these, ignoring case, to decide which typed field to refresh.
        /// </summary>
        public const string RouteChangedStat = "RouteChanged";
        public const string HasAlertStat = "HasAlert";
        public const string ConfigNameStat = "ConfigName";
        public const string SentinelNameStat = "SentinelName";
        public const string CollectorStatusStat = "CollectorStatus";
        public const string LastLatencyStat = "LastLatency";
        public const string JitterStat = "Jitter";
        public const string AverageStat = "Average";
        public const string MinimumStat = "Minimum";
        public const string MaximumStat = "Maximum";
        public const string TotalPacketCountStat = "TotalPacketCount";
        public const string LostPacketCountStat = "LostPacketCount";
        public const string HostHopNumberStat = "HostHopNumber";
        public const string RouteLengthStat = "RouteLength";

        /// <summary>
        /// Holds the SymbolOptions copies made by UpdateOutline, keyed by name with
        /// OrdinalIgnoreCase, so "jitter" and "Jitter" are one entry and the later one replaces the
        /// earlier.
        /// </summary>
        readonly Dictionary<string, IHostStatDef> _allDefs; //The key type must be immutable!!
        /// <summary>
        /// When true, UpdateOutline overwrites each def's StatDefID with its insertion number; when
        /// false, the ID carried by the incoming def is kept.
        /// </summary>
        readonly bool _setDefIDs;
        /// <summary>
        /// Link to the converter this one was filtered from; RegisterTextFile always points it at
        /// the root of the chain, and it stays null on a converter built directly.
        /// </summary>
        SolutionConverter _allStatDefs;
        /// <summary>
        /// Typed views of the built-in stats, set only when UpdateOutline stores a def with the
        /// matching name and null until then. Each is a FormDictionary converted from the stored
        /// copy, so it is a separate object from the dictionary entry.
        /// </summary>
        FormDictionary<bool> _routeChanged;
        FormDictionary<bool> _hasAlert;
        FormDictionary<string> _configName;
        FormDictionary<string> _instanceName;
        FormDictionary<CollectorStatus> _collectorStatus;
        FormDictionary<float> _lastLatency;
        FormDictionary<float> _jitter;
        FormDictionary<float> _average;
        FormDictionary<float> _minimum;
        FormDictionary<float> _maximum;
        FormDictionary<int> _totalPacketCount;
        FormDictionary<int> _lostPacketCount;
        FormDictionary<int> _hostCount;
        FormDictionary<ushort> _hostNumber;

        int _nextDefID = -1; //so the first value returned from Interlocked.Increment(ref) = 0
        /// <summary>
        /// Keeps the EditorProvider objects themselves, because _allDefs holds only SymbolOptions
        /// copies that have no script engine; RegisterTextFile does not carry this list over.
        /// </summary>
        List<EditorProvider> _scriptedDefs = new List<EditorProvider>();

        public SolutionConverter(bool setDefIDs = false)
            {
            // The case-insensitive comparer agrees with SymbolOptions.ExtractTemplate, which also
            // ignores case when the typed fields are chosen.
            _allDefs = new Dictionary<string, IHostStatDef>(20, StringComparer.OrdinalIgnoreCase);
            _setDefIDs = setDefIDs;

            // Fourteen built-ins are registered in a fixed order; since the counter starts at -1,
            // they receive StatDefID and RelativePosition 0 through 13, matching the index
            // comments, and the next def added gets 14.
            if (setDefIDs)
                {
                //do not bother if !setDefIDs
                UpdateOutline(new FormDictionary<bool>(RouteChangedStat, false)); //index 0
                UpdateOutline(new FormDictionary<bool>(HasAlertStat, false)); //index 1
                UpdateOutline(new FormDictionary<string>(ConfigNameStat, String.Empty)); //index 2
                UpdateOutline(new FormDictionary<string>(SentinelNameStat, String.Empty)); //index 3
                // The status value is fully qualified because inside this class the simple name
                // CollectorStatus also names a property.
                UpdateOutline(new FormDictionary<CollectorStatus>(CollectorStatusStat, Seldevel.Controller.CollectorStatus.Uninitialized)); //index 4
                UpdateOutline(new FormDictionary<float>(LastLatencyStat, Single.NaN)); //index 5
                UpdateOutline(new FormDictionary<float>(JitterStat, 0.0f)); //index 6
                UpdateOutline(new FormDictionary<float>(AverageStat, Single.NaN)); //index 7
                UpdateOutline(new FormDictionary<float>(MinimumStat, Single.NaN)); //index 8
                UpdateOutline(new FormDictionary<float>(MaximumStat, Single.NaN)); //index 9
                UpdateOutline(new FormDictionary<int>(TotalPacketCountStat, 0)); //index 10
                UpdateOutline(new FormDictionary<int>(LostPacketCountStat, 0)); //index 11
                UpdateOutline(new FormDictionary<int>(RouteLengthStat, 0)); //index12
                UpdateOutline(new FormDictionary<ushort>(HostHopNumberStat, default(ushort))); //index13
                }
            }

        /// <summary>
        /// Rebuilds a converter from existing defs: this(false) skips the built-ins, each def is
        /// stored as a fresh copy with its StatDefID unchanged, and RelativePosition is renumbered
        /// in enumeration order. Example: defs with IDs 5 and 9 become positions 0 and 1, still
        /// carrying IDs 5 and 9.
        /// </summary>
        public SolutionConverter(
            IEnumerable<IHostStatDef> hostStatDefs) : this(false)
            {
            //do not try to set the defs' IDs, because we will inherit them
            _setDefIDs = false;

            foreach (IHostStatDef def in hostStatDefs)
                {
                UpdateOutline(SymbolOptions.CloneFile(def));
                }
            }

        /// <summary>
        /// Root converter of a RegisterTextFile chain; only RegisterTextFile assigns it.
        /// </summary>
        public SolutionConverter AllStatDefs
            {
            get
                {
                return _allStatDefs;
                }
            private set
                {
                _allStatDefs = value;
                }
            }

        public List<EditorProvider> ScriptedDefs
            {
            get
                {
                return _scriptedDefs;
                }
            private set
                {
                _scriptedDefs = value;
                }
            }

        public FormDictionary<bool> RouteChanged
            {
            get
                {
                return _routeChanged;
                }
            private set
                {
                _routeChanged = value;
                }
            }

        public FormDictionary<bool> HasAlert
            {
            get
                {
                return _hasAlert;
                }
            private set
                {
                _hasAlert = value;
                }
            }

        public FormDictionary<string> ConfigName
            {
            get
                {
                return _configName;
                }
            private set
                {
                _configName = value;
                }
            }

        /// <summary>
        /// Backed by _instanceName, which is filled when a def named SentinelNameStat is stored.
        /// </summary>
        public FormDictionary<string> SentinelName
            {
            get
                {
                return _instanceName;
                }
            private set
                {
                _instanceName = value;
                }
            }

        public FormDictionary<CollectorStatus> CollectorStatus
            {
            get
                {
                return _collectorStatus;
                }
            private set
                {
                _collectorStatus = value;
                }
            }

        public FormDictionary<float> LastLatency
            {
            get
                {
                return _lastLatency;
                }
            private set
                {
                _lastLatency = value;
                }
            }

        public FormDictionary<float> Jitter
            {
            get
                {
                return _jitter;
                }
            private set
                {
                _jitter = value;
                }
            }

        public FormDictionary<float> Average
            {
            get
                {
                return _average;
                }
            private set
                {
                _average = value;
                }
            }

        public FormDictionary<float> Minimum
            {
            get
                {
                return _minimum;
                }
            private set
                {
                _minimum = value;
                }
            }

        public FormDictionary<float> Maximum
            {
            get
                {
                return _maximum;
                }
            private set
                {
                _maximum = value;
                }
            }

        public FormDictionary<int> TotalPacketCount
            {
            get
                {
                return _totalPacketCount;
                }
            private set
                {
                _totalPacketCount = value;
                }
            }

        public FormDictionary<int> LostPacketCount
            {
            get
                {
                return _lostPacketCount;
                }
            private set
                {
                _lostPacketCount = value;
                }
            }

        /// <summary>
        /// Backed by _hostCount, which is filled by a def named RouteLengthStat.
        /// </summary>
        public FormDictionary<int> RouteLength
            {
            get
                {
                return _hostCount;
                }
            private set
                {
                _hostCount = value;
                }
            }

        /// <summary>
        /// Backed by _hostNumber, which is filled by a def named HostHopNumberStat.
        /// </summary>
        public FormDictionary<ushort> HostHopNumber
            {
            get
                {
                return _hostNumber;
                }
            private set
                {
                _hostNumber = value;
                }
            }

        /// <summary>
        /// Registers a scripted stat in both collections. UpdateOutline stores a SymbolOptions
        /// copy, so the provider itself is not numbered there; the lookup then finds that
        /// just-stored copy under the same name and copies its position back onto the provider.
        /// </summary>
        public void Add(EditorProvider def)
            {
            UpdateOutline(def);
            IHostStatDef existing;
            _allDefs.TryGetValue(def.Name, out existing);
            if (existing != null)
                {
                def.RelativePosition = existing.RelativePosition;
                // StatDefID is taken from the copy's RelativePosition, not its StatDefID, so the
                // provider's ID equals its insertion number whether or not _setDefIDs is set.
                def.StatDefID = existing.RelativePosition;
                }
            ScriptedDefs.Add(def);
            }

        /// <summary>
        /// Callers pass a FormDictionary, EditorProvider or SymbolOptions; the first two convert
        /// implicitly into a new SymbolOptions, so the numbering below changes only that copy,
        /// never the caller's object.
        /// </summary>
        void UpdateOutline(SymbolOptions def)
            {
            string name = def.Name;
            // Interlocked increments the counter atomically, and every call consumes a number,
            // including one that replaces an existing name, so positions can have gaps. Example:
            // adding "Jitter" again after the fourteen built-ins drops the old entry and stores
            // the new one at position 14.
            int nextDefID = Interlocked.Increment(ref _nextDefID);
            if (_setDefIDs)
                {
                def.StatDefID = nextDefID;
                }
            // RelativePosition is always overwritten, so positions on incoming defs are never
            // kept.
            def.RelativePosition = nextDefID;

            //add this stat def
            if (_allDefs.ContainsKey(name))
                {
                // Remove-then-Add lets a duplicate name replace the earlier entry instead of
                // throwing from Dictionary.Add.
                _allDefs.Remove(name);
                }
            _allDefs.Add(name, def);

            //switch on special define types
            if (def.ExtractTemplate(ConfigNameStat))
                {
                // The cast runs FormDictionary's user-defined conversion from SymbolOptions,
                // building a new typed object with the same name, default, ID and position. A
                // default of the wrong boxed type, such as a double for a float stat, throws
                // InvalidCastException; a null default becomes default(T0).
                _configName = (FormDictionary<string>)def;
                }
            else if (def.ExtractTemplate(CollectorStatusStat))
                {
                _collectorStatus = (FormDictionary<CollectorStatus>)def;
                }
            else if (def.ExtractTemplate(SentinelNameStat))
                {
                _instanceName = (FormDictionary<string>)def;
                }
            else if (def.ExtractTemplate(LastLatencyStat))
                {
                _lastLatency = (FormDictionary<float>)def;
                }
            else if (def.ExtractTemplate(JitterStat))
                {
                _jitter = (FormDictionary<float>)def;
                }
            else if (def.ExtractTemplate(AverageStat))
                {
                _average = (FormDictionary<float>)def;
                }
            else if (def.ExtractTemplate(MinimumStat))
                {
                _minimum = (FormDictionary<float>)def;
                }
            else if (def.ExtractTemplate(MaximumStat))
                {
                _maximum = (FormDictionary<float>)def;
                }
            else if (def.ExtractTemplate(TotalPacketCountStat))
                {
                _totalPacketCount = (FormDictionary<int>)def;
                }
            else if (def.ExtractTemplate(LostPacketCountStat))
                {
                _lostPacketCount = (FormDictionary<int>)def;
                }
            else if (def.ExtractTemplate(RouteLengthStat))
                {
                _hostCount = (FormDictionary<int>)def;
                }
            else if (def.ExtractTemplate(HostHopNumberStat))
                {
                _hostNumber = (FormDictionary<ushort>)def;
                }
            else if (def.ExtractTemplate(RouteChangedStat))
                {
                _routeChanged = (FormDictionary<bool>)def;
                }
            else if (def.ExtractTemplate(HasAlertStat))
                {
                _hasAlert = (FormDictionary<bool>)def;
                }
            }

        /// <summary>
        /// Lazy sequence over the live dictionary; adding defs while it is being enumerated throws
        /// InvalidOperationException, and its order is Dictionary enumeration order, which is not
        /// guaranteed to match insertion.
        /// </summary>
        public IEnumerable<IHostStatDef> AllocateSolution()
            {
            return _allDefs.Select(kvp => kvp.Value);
            }

        /// <summary>
        /// Snapshot array, unaffected by later changes to the dictionary.
        /// </summary>
        public IHostStatDef[] RegisterPackage()
            {
            return _allDefs.Values.ToArray();
            }

        /// <summary>
        /// Linear scan returning the first def whose StatDefID equals id, or null. When IDs were
        /// not assigned, several defs can share an ID and only one of them is found.
        /// </summary>
        public IHostStatDef ExtractTemplate(int id)
            {
            foreach (KeyValuePair<string, IHostStatDef> kvp in _allDefs)
                {
                if (id == kvp.Value.StatDefID)
                    {
                    return kvp.Value;
                    }
                }

            //not found
            return null;
            }

        /// <summary>
        /// Returns the stored instance itself, not a copy, looked up case-insensitively, or null
        /// when the name is absent.
        /// </summary>
        public IHostStatDef CloneFile(string name)
            {
            IHostStatDef def;
            if (_allDefs.TryGetValue(name, out def))
                {
                return def;
                }

            return null;
            }

        /// <summary>
        /// Throwing variant of CloneFile; the message is the prefix followed directly by the name
        /// and a space, e.g. "SC_ERROR_STAT_NOT_FOUNDFoo ".
        /// </summary>
        public IHostStatDef this[string name]
            => CloneFile(name) ?? throw new Exception(string.Concat("SC_ERROR_STAT_NOT_FOUND", name, " "));

        /// <summary>
        /// Returns a copy of this HostStatDefList, consisting of only the statDefs found in the specified list of IDs.
        /// </summary>
        /// <param name="definedStatIDs">array of statDef IDs to add to the list</param>
        public SolutionConverter RegisterTextFile(int[] definedStatIDs)
            {
            // Built with setDefIDs false, so it has no built-ins, copies keep their IDs, and
            // positions restart at 0.
            SolutionConverter result = new SolutionConverter();
            result.AllStatDefs = this;
            // Walks up the parents so the result always links to the root, however many filtered
            // converters lie in between.
            while ((result.AllStatDefs).AllStatDefs != null)
                {
                result.AllStatDefs = result.AllStatDefs.AllStatDefs;
                }
            if (definedStatIDs == null)
                {
                // With a null ID array every def is copied; ScriptedDefs are not.
                foreach (IHostStatDef def in AllocateSolution())
                    {
                    result.UpdateOutline(SymbolOptions.CloneFile(def));
                    }
                }
            else
                {
                // Copies are added in array order, so positions follow it: IDs [7, 3] give ID 7
                // position 0 and ID 3 position 1. An ID not present makes ExtractTemplate return
                // null, and CloneFile then throws NullReferenceException; a repeated ID replaces
                // its own earlier copy and uses up one extra position.
                foreach (int statDefID in definedStatIDs)
                    {
                    SymbolOptions def = SymbolOptions.CloneFile((ExtractTemplate(statDefID)));
                    result.UpdateOutline(def);
                    }
                }

            return result;
            }

        /// <summary>
        /// IDs come out in the order AllocateSolution enumerates; passing them to RegisterTextFile
        /// copies every def.
        /// </summary>
        public int[] CleanComponent()
            {
            return (from def in AllocateSolution() select def.StatDefID).ToArray();
            }
        }
    }

namespace CoreLib
{

    /// <summary>
    /// Strongly-typed, named scripted stat
    /// </summary>
    [HasSurrogateType(typeof(SymbolOptions))]
    public class EditorProvider : IHostStatDef
    {
        /// <summary>
        /// SolutionConverter.Add writes _statDefID and _ordinalPosition back; the constructor never
        /// sets _defaultValue, so it stays null unless assigned through the property.
        /// </summary>
        int _statDefID;
        string _name;
        TypeCode _typeCode;
        object _defaultValue;
        int _ordinalPosition;
        /// <summary>
        /// One Jint engine per provider, holding the script loaded at construction plus the input
        /// values set on each evaluation; it also serves as the lock object.
        /// </summary>
        readonly Engine _engine;
        readonly JObject _settings;
        /// <summary>
        /// Names of the stats whose current values are exposed to the script as globals of the same
        /// name.
        /// </summary>
        readonly string[] _statsNeeded;

        /// <summary>
        /// Expects settings with a StatsNeeded array of names, a Name string and a DefaultValue
        /// string of script.
        /// </summary>
        public EditorProvider(JObject settings)
            {
            _engine = new Engine();
            _settings = settings;

            _statsNeeded = ((JToken)_settings["StatsNeeded"]).Values<string>().ToArray();

            Name = ((JToken)settings).Value<string>("Name");
            // The scripted stat always reports Single, whatever the script returns.
            TypeCode = Type.GetTypeCode(typeof(float));
            // The DefaultValue setting is run as script rather than stored as a default; it is the
            // only script this engine executes, so it is where the CalculateValue function invoked
            // later has to be defined.
            _engine.Execute(((JToken)settings).Value<string>("DefaultValue"));
            }

        public int StatDefID
            {
            get
                {
                return _statDefID;
                }
            set
                {
                _statDefID = value;
                }
            }

        public string Name
            {
            get
                {
                return _name;
                }
            set
                {
                _name = value;
                }
            }

        public TypeCode TypeCode
            {
            get
                {
                return _typeCode;
                }
            set
                {
                _typeCode = value;
                }
            }

        public object DefaultValue
            {
            get
                {
                return _defaultValue;
                }
            set
                {
                _defaultValue = value;
                }
            }

        public int RelativePosition
            {
            get
                {
                return _ordinalPosition;
                }
            set
                {
                _ordinalPosition = value;
                }
            }

        Engine Engine => _engine;
        JObject Settings => _settings;
        string[] StatsNeeded => _statsNeeded;

        /// <param name="model">The model for this state object.</param>
        public object AllocateSolution(QueueManager model)
            {
            // The lock keeps one caller's input globals from being overwritten by another caller
            // before CalculateValue runs, because all calls share this provider's engine.
            lock (Engine)
                {
                foreach (string moduleName in StatsNeeded)
                    {
                    // Each needed stat is resolved by name through the model's defs, and its
                    // current value is set as a script global under that name.
                    IHostStatDef statDef = model.StatDefs[moduleName];
                    object value = model[statDef];
                    Engine.SetValue(moduleName ?? "", value);
                    }

                // Calls the script's CalculateValue with a new DatabaseFactory as its only
                // argument.
                var result = Engine.Invoke("CalculateValue", new DatabaseFactory());
                // When the check against TemplateSite.captionInstance passes, a JS number comes
                // back as a double from AsNumber, even though TypeCode says Single, and a JS
                // string comes back as a string; any other value throws.
                if (AddinAttribute.NavigateCondition(result, TemplateSite.captionInstance))
                    {
                    if (result.IsNumber())
                        {
                        return result.AsNumber();
                        }
                    if (result.IsString())
                        {
                        return result.AsString();
                        }
                    throw new Exception("Value type not handled");
                    }
                else
                    {
                    // Otherwise SymbolAttribute.captionInstance is returned in place of a computed
                    // value.
                    return SymbolAttribute.captionInstance;
                    }
                }
            }

        /// <summary>
        /// The copy carries the name, ID and position but not the engine. With DefaultValue null,
        /// its TypeCode falls back to an unset field and reads TypeCode.Empty instead of Single.
        /// Add relies on this conversion.
        /// </summary>
        public static implicit operator SymbolOptions(EditorProvider def)
            {
            return new SymbolOptions(def.Name, def.DefaultValue) { StatDefID = def.StatDefID, RelativePosition = def.RelativePosition };
            }
        }
    }

namespace CoreLib
{

    /// <summary>
    /// Strongly-typed, named stat
    /// </summary>
    [HasSurrogateType(typeof(SymbolOptions))]
    public class FormDictionary<T0> : IHostStatDef
    {
        T0 _defaultValue;
        int _statDefID;
        string _name;
        int _ordinalPosition;

        /// <summary>
        /// StatDefID and RelativePosition stay 0 until a converter or a conversion operator sets
        /// them.
        /// </summary>
        public FormDictionary(string name, T0 defaultValue)
            {
            Name = name;
            DefaultValue = defaultValue;
            }

        public T0 DefaultValue
            {
            get
                {
                return _defaultValue;
                }
            set
                {
                _defaultValue = value;
                }
            }

        /// <summary>
        /// Untyped access for IHostStatDef callers; the setter unboxes, so a value of another type
        /// throws InvalidCastException, and null for a value-type T0 throws NullReferenceException.
        /// </summary>
        object IHostStatDef.DefaultValue {
            get
                {
                return DefaultValue;
                }
            set
                {
                DefaultValue = (T0)value;
                }
            }

        public int StatDefID
            {
            get
                {
                return _statDefID;
                }
            set
                {
                _statDefID = value;
                }
            }

        public string Name
            {
            get
                {
                return _name;
                }
            set
                {
                _name = value;
                }
            }

        /// <summary>
        /// The type code is derived from T0 and cannot be changed; the setter throws
        /// InvalidOperationException.
        /// </summary>
        public TypeCode TypeCode
            {
            get
                {
                return Type.GetTypeCode(typeof(T0));
                }
            set
                {
                throw new InvalidOperationException();
                }
            }

        public int RelativePosition
            {
            get
                {
                return _ordinalPosition;
                }
            set
                {
                _ordinalPosition = value;
                }
            }

        /// <summary>
        /// Used by the casts in SolutionConverter.UpdateOutline. Example: a SymbolOptions named
        /// "Jitter" with a null default becomes a FormDictionary&lt;float&gt; whose default is 0
        /// rather than NaN.
        /// </summary>
        public static implicit operator FormDictionary<T0>(SymbolOptions def)
            {
            string name = def.Name;
            T0 defaultValue = default;
            if (def.DefaultValue != null)
                {
                defaultValue = (T0)def.DefaultValue;
                }

            return new FormDictionary<T0>(name, defaultValue) { StatDefID = def.StatDefID, RelativePosition = def.RelativePosition };
            }

        /// <summary>
        /// Boxes the typed default into the new SymbolOptions, whose TypeCode is then derived from
        /// that box; a null string default leaves it at TypeCode.Empty.
        /// </summary>
        public static implicit operator SymbolOptions(FormDictionary<T0> def)
            {
            return new SymbolOptions(def.Name, def.DefaultValue) { StatDefID = def.StatDefID, RelativePosition = def.RelativePosition };
            }

        /// <summary>
        /// Gets or sets the value of this FormDictionary{T0}.
        /// </summary>
        /// <param name="routeStats">The IRouteHostStats instance to get or set the value.</param>
        public T0 this[IRouteHostStat routeStats, T0 defaultValue = default]
            {
            // Only a null routeStats yields the caller's defaultValue; otherwise GetValue receives
            // default(T0), so the argument has no effect there.
            get
                {
                if (routeStats == null)
                    {
                    return defaultValue;
                    }
                else
                    {
                    return routeStats.GetValue(this, default(T0));
                    }
                }
            set
                {
                // The setter has no null check, so a null routeStats throws
                // NullReferenceException.
                routeStats.SetValue(this, value);
                }
            }
        }
    }

namespace CoreLib
{

    /// <summary>
    /// Describes a named stat that is not a built-in type.
    /// </summary>
    [ConstructClass(ConstructType.Surrogate)]
    public class SymbolOptions : IHostStatDef
        {
        TypeCode _typeCode;
        string _name;
        int _defID;
        int _ordinalPosition;
        object _defaultValue;

        public SymbolOptions() { }

        public SymbolOptions(string name, object defaultValue)
            {
            Name = name;
            DefaultValue = defaultValue;
            }

        /// <summary>
        /// A non-null default decides the code, e.g. 1.5f gives Single; the stored value applies
        /// only when the default is null, and it is Empty unless set.
        /// </summary>
        public TypeCode TypeCode
            {
            get
                {
                object defaultValue = DefaultValue;
                if (defaultValue == null)
                    {
                    return _typeCode;
                    }
                else
                    {
                    return Convert.GetTypeCode(defaultValue);
                    }
                }
            set
                {
                _typeCode = value;
                }
            }

        public string Name
            {
            get
                {
                return _name;
                }
            set
                {
                _name = value;
                }
            }

        public int StatDefID
            {
            get
                {
                return _defID;
                }
            set
                {
                _defID = value;
                }
            }

        /// <summary>
        /// Case-insensitive name test used by UpdateOutline; a null Name throws
        /// NullReferenceException.
        /// </summary>
        public bool ExtractTemplate(string name)
            {
            return Name.Equals(name, StringComparison.OrdinalIgnoreCase);
            }

        public int RelativePosition
            {
            get
                {
                return _ordinalPosition;
                }
            set
                {
                _ordinalPosition = value;
                }
            }

        public object DefaultValue
            {
            get
                {
                return _defaultValue;
                }
            set
                {
                _defaultValue = value;
                }
            }

        /// <summary>
        /// Create a copy of a host stat definition
        /// </summary>
        /// <param name="def">Host stat definition to copy</param>
        public static SymbolOptions CloneFile(IHostStatDef def)
            {
            // Copies the name, default reference, ID and position but not a stored type code, so a
            // copy with a null default reports Empty.
            return new SymbolOptions(def.Name, def.DefaultValue) { StatDefID = def.StatDefID, RelativePosition = def.RelativePosition };
            }

        public override string ToString()
            {
            return Name;
            }

        public override bool Equals(object obj)
            {
            IHostStatDef def = obj as IHostStatDef;
            if (def == null)
                {
                return false;
                }

            // Two defs are equal when their ID and type code match, with names ignored; any
            // IHostStatDef, not only a SymbolOptions, can match.
            return def.StatDefID == StatDefID && def.TypeCode == TypeCode;
            }

        /// <summary>
        /// Hashes only the ID, which every pair that Equals accepts shares, so equal objects hash
        /// alike.
        /// </summary>
        public override int GetHashCode()
            {
            return StatDefID.GetHashCode();
            }
        }
    }

namespace Seldevel.Model
{

    /// <summary>
    /// Encapsulates state information for a single CloudConnection.
    /// </summary>
    [Remoting.ConstructClass(Remoting.ConstructType.Surrogate)]
    public class CloudConnectSessionInfo : ICloudConnectSessionInfo
        {
        /// <summary>
        /// Parameter-less constructor for serialization
        /// </summary>
        public CloudConnectSessionInfo()
            {
            }

        /// <summary>
        /// Gets the target used to start the session.
        /// </summary>
        public string OriginalTarget { get; set; }

        /// <summary>
        /// Gets the time that the last sample set was persisted to the log.
        /// </summary>
        public DateTime LastSampleSetPersistedDateTime { get; set; }

        /// <summary>
        /// Gets the time that the last sample set was collected.
        /// </summary>
        public DateTime LastSampleSetCollectedDateTime { get; set; }

        /// <summary>
        /// Gets the client-side session Guid.
        /// </summary>
        public string SessionUniqueID { get; set; }

        /// <summary>
        /// Gets the hub session ID.
        /// </summary>
        public long HubSessionID { get; set; }

        /// <summary>
        /// Gets the ID of the last persisted sample set.
        /// </summary>
        public long LastSampleSetDbId { get; set; }

        /// <summary>
        /// Gets the status of the collector.
        /// </summary>
        public Seldevel.Controller.CollectorMode Status { get; set; }
        }
    }

namespace Seldevel.Model
{

    /// <summary>
    /// The MagHubClient.SentinelConnectionInfo encapsulates the ConnectionState of the MagHubClient's connection to
    /// a Sentinel.
    /// </summary>
    [ConstructClass(ConstructType.Surrogate)]
    public class SentinelConnectionInfo : ISentinelConnectionInfo
        {
        /// <summary>
        /// Parameter-less constructor for XML serialization.
        /// </summary>
        public SentinelConnectionInfo()
            {
            }

        /// <summary>
        /// Like the other members, this is only settable: nothing in this class updates it, so
        /// whoever holds the instance fills in the state, the session count and the last error.
        /// </summary>
        public MagHubClient.MagHubClientConnectionState ConnectionState { get; set; }

        /// <summary>
        /// Gets the number of open sentinel sessions.
        /// </summary>
        public int OpenSentinelSessions { get; set; }

        public string LastConnectionErrorMessage { get; set; }
        }

    /// <summary>
    /// The MagHubClient.MagnetoConnectionInfo encapsulates the ConnectionState of the MagHubClient's connection to
    /// a Magneto.
    /// </summary>
    [ConstructClass(ConstructType.Surrogate)]
    public class MagnetoConnectionInfo : IMagnetoConnectionInfo
        {
        /// <summary>
        /// Parameter-less constructor for XML serialization.
        /// </summary>
        public MagnetoConnectionInfo()
            {
            }

        /// <summary>
        /// Same shape as SentinelConnectionInfo, counting magneto sessions instead.
        /// </summary>
        public MagHubClient.MagHubClientConnectionState ConnectionState { get; set; }

        /// <summary>
        /// Gets the number of open magneto sessions.
        /// </summary>
        public int OpenMagnetoSessions { get; set; }

        public string LastConnectionErrorMessage { get; set; }
        }
    }
