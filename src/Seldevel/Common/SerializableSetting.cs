using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using CoreLib;

namespace Seldevel.Common
{
    /// <summary>
    /// Marks a property as a saved setting; DefaultValue is parsed into the property when a
    /// settings object is built, and a null default leaves the property as the type left it.
    /// </summary>
    public class SerializableSetting : Attribute
    {
        // Note to self for any subsequent modification (because I forgot what this does): 
        //   We use strings as the serialization format so that we can read old configuration files in the future with the caveat
        //   that the parser must be able to parse the old version (stringified) into the new version. This way, deleting
        //   a field simply means that recreating the serialized file will lose the deleted fields information.
        //   Also, this maintains the same structure of serialized file (name => serialized value).
        public string DefaultValue;

        public SerializableSetting(string defaultValue)
        {
            this.DefaultValue = defaultValue;
        }

        public SerializableSetting() { }
    }

    /// <summary>
    /// Base for a named group of settings; every marked property is saved as a string and read back
    /// from one.
    /// </summary>
    public abstract class SerializableSettings
    {
        // Just add to this case-by-case. This is used to parse primitive types, we use these
        // to serialize the setting before saving it. Format would be: 
        // {
        //     "GroupName" : {
        //          "PropName" : "PropValue"
        //     }
        // }
        // This way, it allows for a larger range of complex objects as long as we have a way to
        // represent them as a string and deserialize them from a string.
        private static Dictionary<Type, Func<object, string>> settingSerializers = new Dictionary<Type, Func<object, string>>()
        {
            { typeof(int), i => ((int)i).ToString(NumberFormatInfo.InvariantInfo) },
            { typeof(long), i => ((long)i).ToString(NumberFormatInfo.InvariantInfo) },
            { typeof(float), i => ((float)i).ToString(NumberFormatInfo.InvariantInfo) },
            { typeof(double), i => ((double)i).ToString(NumberFormatInfo.InvariantInfo) },
            { typeof(byte), i => ((byte)i).ToString(NumberFormatInfo.InvariantInfo) },
            { typeof(TimeSpan), i => ((TimeSpan)i).ToString(StubToken.NavigateCondition(1898), CultureInfo.InvariantCulture) },
            { typeof(DateTime), i => ((DateTime)i).ToUniversalTime().ToString(StubToken.NavigateCondition(152869), CultureInfo.InvariantCulture) },
            { typeof(List<string>), i => string.Join(StubToken.NavigateCondition(214), (IEnumerable<string>)FormService.NavigateCondition(i)) }
        };

        // Just add to this case by case
        private const string dateTimeFormat = "yyyy-MM-dd HH:mm:ss.fff";
        /// <summary>
        /// Types missing here go through Enum.Parse for enums, otherwise through a constructor that
        /// takes one string.
        /// </summary>
        private static Dictionary<Type, Func<string, object>> settingDeserializers = new Dictionary<Type, Func<string, object>>()
        {
            { typeof(string), i => i },
            { typeof(int), i => int.Parse(i, NumberFormatInfo.InvariantInfo) },
            { typeof(long), i => long.Parse(i, NumberFormatInfo.InvariantInfo) },
            { typeof(float), i => float.Parse(i, NumberFormatInfo.InvariantInfo) },
            { typeof(double), i => double.Parse(i, NumberFormatInfo.InvariantInfo) },
            { typeof(byte), i => byte.Parse(i, NumberFormatInfo.InvariantInfo) },
            { typeof(bool), i => bool.Parse(i) },
            { typeof(TimeSpan), i => TimeSpan.ParseExact(i, StubToken.NavigateCondition(1898), CultureInfo.InvariantCulture) },
            { typeof(DateTime), i => DateTime.SpecifyKind(DateTime.ParseExact(i, StubToken.NavigateCondition(152869), CultureInfo.InvariantCulture), DateTimeKind.Utc) },
            { typeof(List<string>), i => new List<string>(i.Split(',')) }
        };

        /// <summary>
        /// Defaults are parsed with the same rules used for file values, so a default that cannot
        /// be parsed throws from the constructor.
        /// </summary>
        public SerializableSettings(string settingsGroupName)
        {
            GroupName = settingsGroupName;

            var props = GetType().GetProperties();
            foreach (var prop in props.Where(prop => prop.IsDefined(typeof(SerializableSetting))))
            {
                var defaultValue = prop.GetCustomAttribute<SerializableSetting>().DefaultValue;
                if (defaultValue == null) continue;

                var valueObject = settingStringToObject(defaultValue, prop.PropertyType);
                prop.SetValue(this, valueObject);
            }
        }

        /// <summary>
        /// Null becomes an empty string, so a null value and an empty value compare equal when
        /// checked against the default.
        /// </summary>
        private static string settingObjectToString(object obj)
        {
            // Right now, we only try and serialize settings that have a corresponding serializer
            //  Else just call my class's ToString()
            if (obj == null) return "";

            Type type = obj.GetType();
            return settingSerializers.ContainsKey(type) ? settingSerializers[type](obj) : obj.ToString();
        }

        private static object settingStringToObject(string settingString, Type type)
        {
            // If enum, parse like enum
            if (type.GetTypeInfo().IsEnum) return Enum.Parse(type, settingString);

            if (settingDeserializers.ContainsKey(type)) return settingDeserializers[type](settingString);
            return Activator.CreateInstance(type, settingString);
        }

        public static T GetDefault<T>()
        {
            return (T)Activator.CreateInstance(typeof(T));
        }

        public string GroupName { get; private set; }

        /// <summary>
        /// T must be exactly the runtime type, not a base type, and needs a public parameterless
        /// constructor; only marked properties are copied, and reference values are shared, not
        /// duplicated.
        /// </summary>
        public T Clone<T>()
        {
            Type type = GetType();
            if (typeof(T) != type) throw new Exception(StubToken.NavigateCondition(78303));
            T clone = Activator.CreateInstance<T>();
            var props = type.GetProperties().Where(prop => prop.IsDefined(typeof(SerializableSetting)));
            foreach (var prop in props)
            {
                prop.SetValue(clone, prop.GetValue(this));
            }
            return clone;
        }

        /// <summary>
        /// A fresh instance gives the defaults to compare against, so the subclass needs a
        /// parameterless constructor. Only values whose text differs from the default text are
        /// written; for example, an int left at its default of 5 is omitted and comes back from the
        /// default on load.
        /// </summary>
        public Dictionary<string, string> Serialize()
        {
            Type type = GetType();
            var defaultInstance = Activator.CreateInstance(type);
            var props = type.GetProperties().Where(prop => prop.IsDefined(typeof(SerializableSetting)));
            var dict = new Dictionary<string, string>(); // prop name => serialized val
            foreach (var prop in props)
            {
                var serializedName = prop.Name;
                var serializedValue = settingObjectToString(prop.GetValue(this));
                var defaultValue = settingObjectToString(prop.GetValue(defaultInstance));

                if (serializedValue != defaultValue)
                    dict.Add(serializedName, serializedValue);
            }
            return dict;
        }

        /// <summary>
        /// Properties missing from dict keep their current value. A value that fails to parse is
        /// recorded and replaced by the default, so one bad entry never stops the rest from
        /// loading.
        /// </summary>
        public static SerializableSettings DeserializeInto(object instance, Dictionary<string, string> dict, out EditorLoader[] parsingExceptions)
        {
            var type = instance.GetType();
            var props = type.GetProperties().Where(prop => prop.IsDefined(typeof(SerializableSetting)));
            var parsingExceptionsList = new List<EditorLoader>();
            var defaultInstance = Activator.CreateInstance(type);
            foreach (var prop in props)
            {
                if (!dict.ContainsKey(prop.Name)) continue;
                try
                {
                    var value = settingStringToObject(dict[prop.Name], prop.PropertyType);
                    prop.SetValue(instance, value);
                }
                catch (Exception e)
                {
                    parsingExceptionsList.Add(new EditorLoader(e, prop.Name, dict[prop.Name], prop.PropertyType.Name));
                    // We need to find the default string, because maybe the default valueObject is a custom type
                    //  ie we want a new instance if string parsing failed, we want the default valueObject.
                    var value = settingStringToObject(settingObjectToString(prop.GetValue(defaultInstance)), prop.PropertyType);
                    prop.SetValue(instance, value);
                }
            }
            parsingExceptions = parsingExceptionsList.ToArray();
            return (SerializableSettings)instance;
        }

        public static T Deserialize<T>(Dictionary<string, string> dict, out EditorLoader[] parsingExceptions)
        {
            return (T)(object)DeserializeInto(Activator.CreateInstance<T>(), dict, out parsingExceptions);
        }
    }
}
