using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Seldevel.Settings
{
    /// <summary>
    /// Base of all settings objects. The properties marked with SettingAttribute are what is saved
    /// (as JSON through Newtonsoft.Json) and what a new object takes its defaults from.
    /// Subclasses hook into saving and loading through OnSerializing/OnSerialized and the
    /// [OnDeserialized] callbacks, and into copying through CopyFrom.
    /// </summary>
    public abstract class SettingsBase
    {
        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new SettingsContractResolver(),
            Formatting = Formatting.Indented
        };

        protected SettingsBase()
        {
            ApplyDefaults();
        }

        /// <summary>
        /// Puts the declared defaults into this object's settings and initializes the settings
        /// objects it holds.
        /// </summary>
        public virtual void Initialize()
        {
            ApplyDefaults();
            foreach (var property in GetSettingProperties(GetType()))
            {
                var child = property.GetValue(this) as SettingsBase;
                if (child != null)
                {
                    child.Initialize();
                }
            }
        }

        /// <summary>
        /// Called before the object is written.
        /// </summary>
        public virtual void OnSerializing()
        {
        }

        /// <summary>
        /// Called after the object is written.
        /// </summary>
        public virtual void OnSerialized()
        {
        }

        /// <summary>
        /// Copies the settings of another object of this type into this one, except those marked
        /// CanCopy = false. Settings objects held by the source are copied, not shared.
        /// </summary>
        public virtual void CopyFrom(SettingsBase copyFrom)
        {
            var json = copyFrom.SerializeAsJObject();
            foreach (var property in GetSettingProperties(GetType()))
            {
                var attribute = property.GetCustomAttribute<SettingAttribute>(true);
                if (!attribute.CanCopy)
                {
                    json.Remove(property.Name);
                }
            }
            PopulateFrom(json.ToString(Formatting.None), this);
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this, SerializerSettings);
        }

        public JObject SerializeAsJObject()
        {
            return JObject.FromObject(this, JsonSerializer.Create(SerializerSettings));
        }

        public static T Deserialize<T>(string json) where T : SettingsBase, new()
        {
            var settings = new T();
            PopulateFrom(json, settings);
            return settings;
        }

        public static SettingsBase Deserialize(JObject json, Type type)
        {
            var settings = (SettingsBase)Activator.CreateInstance(type);
            if (json != null)
            {
                PopulateFrom(json.ToString(Formatting.None), settings);
            }
            return settings;
        }

        /// <summary>
        /// Reads the JSON into an existing object; settings the JSON does not name keep their
        /// values.
        /// </summary>
        public static void DeserializeInto(string json, SettingsBase target)
        {
            PopulateFrom(json, target);
        }

        private static void PopulateFrom(string json, object target)
        {
            JsonConvert.PopulateObject(json, target, SerializerSettings);
        }

        private void ApplyDefaults()
        {
            foreach (var property in GetSettingProperties(GetType()))
            {
                var attribute = property.GetCustomAttribute<SettingAttribute>(true);
                if (!attribute.HasDefaultValue || property.SetMethod == null)
                {
                    continue;
                }
                var value = attribute.GetDefaultValue(property.PropertyType);
                if (value == null && property.PropertyType.IsValueType && Nullable.GetUnderlyingType(property.PropertyType) == null)
                {
                    continue;
                }
                property.SetValue(this, value);
            }
        }

        internal static IEnumerable<PropertyInfo> GetSettingProperties(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0 && p.GetCustomAttribute<SettingAttribute>(true) != null);
        }

        [OnSerializing]
        internal void OnSerializingCallback(StreamingContext context)
        {
            OnSerializing();
        }

        [OnSerialized]
        internal void OnSerializedCallback(StreamingContext context)
        {
            OnSerialized();
        }

        /// <summary>
        /// Writes only the marked settings of SettingsBase types; lists are read into fresh lists,
        /// while settings objects already present are filled in place (so an interface-typed
        /// setting keeps its concrete object).
        /// </summary>
        private class SettingsContractResolver : DefaultContractResolver
        {
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                var properties = base.CreateProperties(type, memberSerialization);
                if (!typeof(SettingsBase).IsAssignableFrom(type))
                {
                    return properties;
                }
                var names = new HashSet<string>(GetSettingProperties(type).Select(p => p.Name));
                var result = properties.Where(p => names.Contains(p.UnderlyingName)).ToList();
                foreach (var property in result)
                {
                    property.Ignored = false;
                    if (typeof(IEnumerable).IsAssignableFrom(property.PropertyType) && property.PropertyType != typeof(string) && !typeof(JToken).IsAssignableFrom(property.PropertyType))
                    {
                        property.ObjectCreationHandling = ObjectCreationHandling.Replace;
                    }
                }
                return result;
            }
        }
    }

    public static class SettingsBaseExtensions
    {
        /// <summary>
        /// Reads the JSON text into an existing settings object.
        /// </summary>
        public static void DeserializeInto(this string json, SettingsBase target)
        {
            SettingsBase.DeserializeInto(json, target);
        }
    }
}
