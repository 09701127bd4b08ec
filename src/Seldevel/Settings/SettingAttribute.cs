using System;
using System.ComponentModel;
using System.Globalization;
using Seldevel.Common;

namespace Seldevel.Settings
{
    /// <summary>
    /// Marks a property of a SettingsBase as a saved setting, with the value a new settings object
    /// starts with. A default given as text, or as a type and text, is converted to the property's
    /// type when it is applied.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class SettingAttribute : Attribute
    {
        private object _defaultValue;
        private readonly Type _defaultValueType;

        public SettingAttribute()
        {
            CanCopy = true;
        }

        public SettingAttribute(object defaultValue, ProductOS os = ProductOS.NotSpecified, bool hasDefaultValue = true, bool notMaxiOnly = false)
        {
            _defaultValue = defaultValue;
            OS = os;
            HasDefaultValue = hasDefaultValue;
            NotMaxiOnly = notMaxiOnly;
            CanCopy = true;
        }

        public SettingAttribute(Type defaultValueType, string defaultValue)
        {
            _defaultValueType = defaultValueType;
            _defaultValue = defaultValue;
            HasDefaultValue = true;
            CanCopy = true;
        }

        public object DefaultValue
        {
            get { return _defaultValue; }
            set
            {
                _defaultValue = value;
                HasDefaultValue = true;
            }
        }

        public bool HasDefaultValue { get; private set; }

        public ProductOS OS { get; private set; }

        public bool NotMaxiOnly { get; private set; }

        /// <summary>
        /// False keeps CopyFrom from copying this setting.
        /// </summary>
        public bool CanCopy { get; set; }

        /// <summary>
        /// The default converted to the given property type.
        /// </summary>
        public object GetDefaultValue(Type propertyType)
        {
            object value = _defaultValue;
            Type targetType = Nullable.GetUnderlyingType(propertyType) ?? propertyType;
            if (value == null || targetType.IsInstanceOfType(value))
            {
                return value;
            }

            string text = value as string;
            if (text != null)
            {
                Type parseType = _defaultValueType ?? targetType;
                if (targetType == typeof(string))
                {
                    return text;
                }
                if (text.Length == 0 && parseType != typeof(string))
                {
                    return null;
                }
                return TypeDescriptor.GetConverter(parseType).ConvertFromInvariantString(text);
            }

            if (targetType.IsEnum)
            {
                return Enum.ToObject(targetType, value);
            }
            return Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
        }
    }
}
