using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Seldevel.Utils
{
    /// <summary>
    /// Base of enumeration classes: a fixed set of named values, each a public static readonly
    /// field of the subclass.
    /// </summary>
    public abstract class Enumeration
    {
        protected Enumeration(int value, string displayName)
        {
            Value = value;
            DisplayName = displayName;
        }

        public int Value { get; private set; }

        public string DisplayName { get; private set; }

        public override string ToString()
        {
            return DisplayName;
        }

        /// <summary>
        /// All values T declares, in declaration order.
        /// </summary>
        public static IEnumerable<T> GetAll<T>() where T : Enumeration
        {
            return typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)
                .Where(f => f.FieldType == typeof(T))
                .Select(f => (T)f.GetValue(null));
        }

        /// <summary>
        /// The value of T with the given number, or T's first value when none has it.
        /// </summary>
        public static T FromValueOrFirst<T>(int value) where T : Enumeration
        {
            var all = GetAll<T>().ToList();
            return all.FirstOrDefault(e => e.Value == value) ?? all.First();
        }
    }
}
