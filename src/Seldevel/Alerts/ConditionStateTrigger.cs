/*
 * Defines a closed set of five trigger instances on the Enumeration base that choose when an alert
 * action fires. Values 1 to 5 are fixed here and used as the JSON form. Triggers gives the choices
 * without AlwaysNotifyAction.
 */
using MetaUI;
using Newtonsoft.Json;
using Seldevel.Utils;
using System;
using System.Linq;

namespace Seldevel.Alerts
{
	[JsonConverter(typeof(ValueConverter))]
	public class ConditionStateTrigger : Enumeration
	{
		/// <summary>
		/// The private constructor limits instances to the static fields, so the hop handler can
		/// compare triggers with ==.
		/// </summary>
		private ConditionStateTrigger(int value, string displayName) : base(value, displayName)
		{
		}

		public static readonly ConditionStateTrigger WhenAlertConditionsStart = new ConditionStateTrigger(1, "Start - When the Alert Conditions Are Met Once");
		public static readonly ConditionStateTrigger WhenAlertConditionsEnd = new ConditionStateTrigger(2, "End - When the Alert Conditions Are No Longer Met");
		public static readonly ConditionStateTrigger EachTimeAlertConditionsFail = new ConditionStateTrigger(3, "Every Time Hop Fails - Each Time the Alert Conditions Are Met");
		public static readonly ConditionStateTrigger EachTimeAlertConditionsPass = new ConditionStateTrigger(4, "Every Time Hop Passes - Each Time the Alert Conditions Are Not Met");
		public static readonly ConditionStateTrigger AlwaysNotifyAction = new ConditionStateTrigger(5, "Always Notify Action");

		/// <summary>
		/// Hides the base lookup so that callers get a typed ConditionStateTrigger.
		/// </summary>
		public static new ConditionStateTrigger GetFromValue(int value)
		{
			return Enumeration.FromValueOrFirst<ConditionStateTrigger>(value);
		}

		public static ConditionStateTrigger[] Triggers()
		{
			// Leaves out value 5; the order is whatever GetAll returns.
			return GetAll<ConditionStateTrigger>().Where(c => c != ConditionStateTrigger.AlwaysNotifyAction).ToArray();
		}

		/// <summary>
		/// Written as its number and read back as the one instance with that number, so a trigger
		/// that crossed the transport still compares equal (==) to the static fields.
		/// </summary>
		private sealed class ValueConverter : JsonConverter
		{
			public override bool CanConvert(Type objectType) => objectType == typeof(ConditionStateTrigger);

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => writer.WriteValue(((ConditionStateTrigger)value).Value);

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
				=> reader.TokenType == JsonToken.Null ? null : GetFromValue(Convert.ToInt32(reader.Value));
		}
	}
}
