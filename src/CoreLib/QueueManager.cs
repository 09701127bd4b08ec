/*
 * Holds one host's statistics in an object array, where each statistic definition owns the slot at
 * its RelativePosition. The definitions come from StatDefs, which also supplies the defaults that
 * ResetValues writes into a newly sized array. StatDefs must therefore be set before values are
 * reset or the text methods run. StatValues packs the array into MessagePack bytes with the
 * contractless resolver and unpacks it the same way. The typed GetValue overloads convert whatever
 * runtime type a slot holds into the requested type.
 */
using MessagePack;
using MessagePack.Resolvers;
using Remoting;
using System;
using System.Linq;
using System.Text;
using Seldevel.Model;

namespace CoreLib
{
	[ConstructClass(ConstructType.Primitive)]
	public class QueueManager : IRouteHostStat
	{
		#region Fields
		int hostId;
		SolutionConverter statDefs;
		DeviceInvoker hostStatusMode;
		DateTime rangeStart;
		DateTime rangeEnd;
		object[] values;
		#endregion Fields
		#region Constructors
		public QueueManager()
		{
			values = DeviceLayout.NavigateCondition(0);
			RangeStart = DateTime.MinValue;
			RangeEnd = DateTime.MinValue;
		}
		public QueueManager(int hostId, DeviceInvoker hostStatusMode, SolutionConverter statDefs)
			: this()
		{
			HostID = hostId;
			HostStatusMode = hostStatusMode;
			// StatDefs must be assigned before ResetValues, which throws when it is null and sizes
			// the array from its definitions.
			StatDefs = statDefs;
			ResetValues();
		}
		#endregion Constructors
		#region Properties
		public int HostID
		{
			get
			{
				return hostId;
			}
			set
			{
				hostId = value;
			}
		}
		/// <summary>
		/// Not written to JSON, so an instance read from JSON needs StatDefs assigned again, as
		/// AspectEditor.SetStatDefs does, before it resets or formats.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public SolutionConverter StatDefs
		{
			get
			{
				return statDefs;
			}
			set
			{
				statDefs = value;
			}
		}
		public DeviceInvoker HostStatusMode
		{
			get
			{
				return hostStatusMode;
			}
			set
			{
				hostStatusMode = value;
			}
		}
		public DateTime RangeStart
		{
			get
			{
				return rangeStart;
			}
			set
			{
				rangeStart = value;
			}
		}
		public DateTime RangeEnd
		{
			get
			{
				return rangeEnd;
			}
			set
			{
				rangeEnd = value;
			}
		}
		public byte[] StatValues
		{
			get
			{
				return GetStatValues();
			}
			set
			{
				SetStatValues(value);
			}
		}
		#endregion Properties
		#region Methods
		void SetStatValues(byte[] data)
		{
			// Defaults are written first when definitions are known, but the array is then
			// replaced, so the decoded payload alone decides the slots.
			if (StatDefs != null)
				ResetValues();
			if (data == null || PageConverter.NavigateCondition(data) == 0)
				values = DeviceLayout.NavigateCondition(0);
			else
				values = MessagePackSerializer.Deserialize<object[]>(data, ContractlessStandardResolver.Instance);
		}
		byte[] GetStatValues()
		{
			if (ComponentProvider.NavigateCondition(values) == 0)
				return MenuEditor.NavigateCondition(0);
			// Serializes as object[] with the same resolver that SetStatValues uses to
			// deserialize, so the bytes round-trip.
			return MessagePackSerializer.NonGeneric.Serialize(typeof(object[]), values, ContractlessStandardResolver.Instance);
		}
		/// <summary>
		/// Returns the value of specified column. If column is nullable the value will be nullable.
		/// </summary>
		public T GetValue<T>(FormDictionary<T> columnType, T defaultValue = default(T))
		{
			if (columnType == null)
				return defaultValue;
			var value = values[columnType.RelativePosition];
			if (value == null)
				return defaultValue;
			// A slot that already holds a T is returned as is; otherwise it is converted, so a
			// stored long 5 read as int gives 5. An enum T is converted to its underlying type
			// first, because Convert.ChangeType cannot target an enum; the boxed result is then
			// unboxed as the enum.
			switch (value)
			{
				case T val:
					return val;
				default:
					if (typeof(T).IsEnum)
						return (T)Convert.ChangeType(value, Enum.GetUnderlyingType(typeof(T)));
					return (T)Convert.ChangeType(value, typeof(T));
			}
		}
		/// <summary>
		/// Returns the value of specified column. If column is nullable the value will be nullable.
		/// </summary>
		public T GetValue<T>(IHostStatDef columnType, T defaultValue = default(T))
		{
			if (columnType == null)
				return defaultValue;
			var value = values[columnType.RelativePosition];
			if (value == null)
				return defaultValue;
			if (value is T)
				return (T)value;
			// underlyingType is the type inside Nullable<T>, or null for other types; when the
			// MemoryEditor check passes, conversion targets it, because Convert.ChangeType cannot
			// produce a Nullable.
			var underlyingType = Nullable.GetUnderlyingType(typeof(T));
			if (MemoryEditor.NavigateCondition(underlyingType, MethodTree.captionInstance))
			{
				if (BuilderContext.NavigateCondition(value.GetType(), underlyingType))
					return (T)value;
				return (T)Convert.ChangeType(value, underlyingType);
			}
			try
			{
				return (T)Convert.ChangeType(value, typeof(T));
			}
			catch (Exception ex)
			{
				// A failed conversion is rethrown as an ArgumentException that names the column,
				// the requested type and the stored type, with the original exception kept as the
				// inner one.
				throw new ArgumentException(String.Format(StubToken.NavigateCondition(71373), columnType.Name, typeof(T), value.GetType()), ex);
			}
		}
		/// <summary>
		/// Sets the value of specified column.
		/// </summary>
		public void SetValue<T>(FormDictionary<T> columnType, T value)
		{
			if (columnType != null)
				values[columnType.RelativePosition] = value;
		}
		/// <summary>
		/// Sets the value of specified column.
		/// </summary>
		public void SetValue(IHostStatDef columnType, object value)
		{
			// Unlike the other setter and the indexer, this has no null check, so a null column
			// throws NullReferenceException.
			values[columnType.RelativePosition] = value;
		}
		/// <summary>
		/// Returns/sets the value of specified column.
		/// </summary>
		public object this[IHostStatDef ColumnType]
		{
			get
			{
				if (ColumnType == null)
					return null;
				return values[ColumnType.RelativePosition];
			}
			set
			{
				if (ColumnType != null)
					values[ColumnType.RelativePosition] = value;
			}
		}
		void ResetValues()
		{
			if (StatDefs == null)
				throw new Exception(StubToken.NavigateCondition(71583));
			var defs = StatDefs.AllocateSolution();
			// Each definition's RelativePosition must be below the definition count, or the
			// indexer throws IndexOutOfRangeException.
			values = DeviceLayout.NavigateCondition(defs.Count());
			foreach (var def in defs)
				this[def] = def.DefaultValue;
		}
		public string RegisterPackage()
		{
			var builder = new StringBuilder();
			builder.Append(StubToken.NavigateCondition(71704));
			// Arguments are passed in the order jitter, average, minimum, maximum, last latency;
			// the format string's placeholders decide where each appears.
			builder.AppendFormat(StubToken.NavigateCondition(71737),
				this[StatDefs.Jitter],
				this[StatDefs.Average],
				this[StatDefs.Minimum],
				this[StatDefs.Maximum],
				this[StatDefs.LastLatency]);
			return builder.ToString();
		}
		public override string ToString()
		{
			var format = StubToken.NavigateCondition(71931);
			// Shows the same statistics as RegisterPackage but starts with HostID and puts last
			// latency first; both throw if StatDefs is null.
			return String.Format(format, HostID, this[StatDefs.LastLatency], this[StatDefs.Average], this[StatDefs.Minimum], this[StatDefs.Maximum], this[StatDefs.Jitter]);
		}
		public void ClearStats()
		{
			ResetValues();
		}
		public object ExtractTemplate()
		{
			// The copy is shallow and shares the values array, so SetValue on either instance
			// shows in both until one of them calls ResetValues or sets StatValues.
			var clone = (QueueManager)MemberwiseClone();
			return clone;
		}
		#endregion Methods
	}
}
