/*
 * Groups sealed classes that each hold one static NavigateCondition helper wrapping a single
 * operation. The operations are reading an array's length as an unsigned integer, allocating an
 * empty array, casting or as-casting an object, resetting a ref argument to its default, fetching
 * a type handle, adding two TimeSpans, or converting a string to an XName. The helpers share no
 * state and can be called in any order.
 */
using System;
using System.Threading.Tasks;
using Seldevel.Alerts;
using Seldevel.Model;
using Seldevel.Persistence;

namespace CoreLib {
    internal sealed class ActionDictionary {
        internal static nuint NavigateCondition(IHost[] hosts) {
            // Length is never negative, so widening it to nuint keeps the value; a null array
            // throws NullReferenceException.
            return (nuint)hosts.Length;
        }
    }

    internal sealed class ActionEditor {
        internal static ToolbarInfo[] NavigateCondition(int length) {
            return new ToolbarInfo[length];
        }
    }

    internal sealed class ActionFactory {
        internal static MemoryTable NavigateCondition(object value) {
            // A hard cast: an object of another type throws InvalidCastException, unlike the
            // as-casts in this file, which yield null.
            return (MemoryTable)value;
        }
    }

    internal sealed class ActionQueue {
        internal static char[] NavigateCondition(int length) {
            return new char[length];
        }
    }

    internal sealed class ActionSite {
        internal static Exception NavigateCondition(object value) {
            // Returns null instead of throwing when value is not an Exception, so callers must
            // check the result.
            return value as Exception;
        }
    }

    internal sealed class ActionToken {
        internal static XmlFileInfo NavigateCondition(object value) {
            return (XmlFileInfo)value;
        }
    }

    internal sealed class ActionTree {
        internal static SessionAlreadyInUseException NavigateCondition(object value) {
            return value as SessionAlreadyInUseException;
        }
    }

    internal sealed class ActivatorCollection {
        internal static void NavigateCondition(ref float? value) {
            // Clears the nullable so it has no value afterwards.
            value = default;
        }
    }

    internal sealed class ActivatorContext {
        internal static float[] NavigateCondition(int length) {
            return new float[length];
        }
    }

    internal sealed class ActivatorEventArgs {
        internal static RuntimeTypeHandle NavigateCondition() {
            return typeof(DateTimeOffset).TypeHandle;
        }
    }

    internal sealed class ActivatorManager {
        internal static RuntimeTypeHandle NavigateCondition() {
            return typeof(AlertTemplateDataSource).TypeHandle;
        }
    }

    internal sealed class ActivatorScope {
        internal static void NavigateCondition(ref System.Runtime.CompilerServices.ConfiguredTaskAwaitable<Task>.ConfiguredTaskAwaiter awaiter) {
            awaiter = default;
        }
    }

    internal sealed class ActivityConverter {
        internal static ulong NavigateCondition(ReferenceContext[] contexts) {
            return (ulong)contexts.Length;
        }
    }

    internal sealed class ActivitySerializer {
        internal static TimeSpan NavigateCondition(TimeSpan left, TimeSpan right) {
            // TimeSpan addition throws OverflowException when the sum falls outside TimeSpan's
            // range.
            return left + right;
        }
    }

    internal sealed class ActivitySettings {
        internal static System.Xml.Linq.XName NavigateCondition(string name) {
            // Relies on XName's implicit conversion from string, which accepts an expanded
            // "{namespace}local" form as well as a plain local name.
            return name;
        }
    }

    internal sealed class ActivityTable {
        internal static Newtonsoft.Json.Linq.JProperty NavigateCondition(object value) {
            return value as Newtonsoft.Json.Linq.JProperty;
        }
    }
}
