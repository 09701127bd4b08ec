/*
 * Prepares remote serialization. On the first Init call it registers custom byte serializers for
 * MetaSettings and ExceptionBundle, each moving its data as UTF-8 text. On every call it passes
 * ContractHelper.Init the given ConstructType and a one-element array holding the assembly of a
 * type obtained through AssistantTable.
 */
using System;
using System.Text;
using CoreLib;
using MetaUI;
using Seldevel.ExceptionManagement;
using Remoting;

namespace Seldevel.Common
{
	public static class RemoteHelper
	{
		/// <summary>
		/// The flag is set only after all registrations finish, so an exception part-way through
		/// leaves it false and the next Init runs the registration block again.
		/// </summary>
		private static bool _initialized = false;
		static RemoteHelper()
		{
		}

		public static void Init(ConstructType type)
		{
			if (!_initialized)
			{
				new PcitureHelper();
				Serializer.RegisterCustomSerializer<MetaSettings>(SerializeMetaSettings, DeserializeMetaSettings);
				Serializer.RegisterCustomSerializer<ExceptionBundle>((object obj) =>
				{
					// The bundle is written as compact JSON using Formatting.None, then encoded as
					// UTF-8. The deserializer below decodes the same encoding and parses the text
					// back into an ExceptionBundle.
					var json = ProcessConverter.NavigateCondition(obj).ToJson(Newtonsoft.Json.Formatting.None);
					return Encoding.UTF8.GetBytes(json);
				}, (Type t, byte[] b) =>
				{
					var json = Encoding.UTF8.GetString(b);
					return Newtonsoft.Json.JsonConvert.DeserializeObject<ExceptionBundle>(json);
				});
				_initialized = true;
			}
			// This part runs on every Init call, not only the first, so ContractHelper.Init is
			// called again on each repeat.
			var assemblies = AspectSettings.NavigateCondition(1);
			assemblies[0] = Type.GetTypeFromHandle(AssistantTable.NavigateCondition()).Assembly;
			ContractHelper.Init(type, assemblies);
		}

		public static byte[] SerializeMetaSettings(object obj)
		{
			var ms = PathConverter.NavigateCondition(obj).Serialize(false);
			return Encoding.UTF8.GetBytes(ms);
		}

		/// <summary>
		/// Reverses SerializeMetaSettings by decoding the UTF-8 bytes and parsing the text with
		/// MetaSettings.Deserialize.
		/// </summary>
		public static object DeserializeMetaSettings(Type type, byte[] bytes)
		{
			return MetaSettings.Deserialize(Encoding.UTF8.GetString(bytes));
		}
	}
}
