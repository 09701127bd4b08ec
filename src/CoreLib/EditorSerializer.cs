/*
 * Turns exceptions and stack traces into strings and string dictionaries for reporting.
 * UpdateOutline flattens an exception's inner chain. AllocateSolution, RegisterPackage and
 * ExtractTemplate each walk that same flattened order, so their two lists line up index by index
 * with it. PrintAddin formats each stack frame as one line, gathering its fields through
 * CleanComponent so that one failing field does not lose the rest. EnableDirectory caches the
 * formatted trace in the exception's Data under the marker key, and ExtractTemplate later picks
 * that entry up.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace CoreLib
{
    public static class EditorSerializer
    {
        /// <summary>
        /// Data key under which EnableDirectory caches formatted frames; ExtractTemplate keeps only
        /// string keys that contain it.
        /// </summary>
        private const string STACK_WITH_FRAME_INFO = "STACK_WITH_FRAME_INFO";
        /// <summary>
        /// Types AllocateSolution looks past as wrappers; IsAssignableFrom makes their subclasses
        /// match too.
        /// </summary>
        private static readonly Type[] wrapperExceptionTypes =
        {
            typeof(TimeoutException),
            typeof(AggregateException)
        };

        /// <summary>
        /// Non-primitive property types RegisterPackage still copies; nullable and enum types match
        /// neither this list nor IsPrimitive, so they are left out.
        /// </summary>
        private static Type[] simpleValueTypes =
{
            typeof(string),
    typeof(decimal),
    typeof(DateTime),
    typeof(DateTimeOffset),
    typeof(TimeSpan),
    typeof(Guid),
    typeof(Uri)
        };

        /// <summary>
        /// True for a timeout or aggregate exception itself; otherwise only the inner exception
        /// decides, and a missing inner gives false.
        /// </summary>
        public static bool NavigateCondition(Exception exception)
        {
            return exception is TimeoutException
                   || exception is AggregateException
                   || (exception.InnerException?.NavigateCondition<Remoting.ServiceNotFoundException>() ?? false);
        }

        public static IEnumerable<Exception> UpdateOutline(this Exception exception)
        {
            for (var ce = exception; ce != null; ce = ce.InnerException)
            {
                // An aggregate with several inners ends the walk here, because its InnerException
                // is the first of InnerExceptions and following it would repeat that inner.
                // Example: Timeout -> Aggregate{X, Y} yields Timeout, Aggregate, then X's chain,
                // then Y's chain.
                if (ce is AggregateException ae && ae.InnerExceptions.Count > 1)
                {
                    yield return ce;
                    foreach (var inner in ae.InnerExceptions.SelectMany(UpdateOutline))
                        yield return inner;
                    yield break;
                }
                // An aggregate with a single inner falls through to here and the loop continues
                // into that inner.
                yield return ce;
            }
        }

        public static Exception AllocateSolution(this Exception exception)
        {
            // Picks the first flattened entry that is not a wrapper, so Aggregate{Timeout,
            // IOException} gives the IOException; if every entry is a wrapper, the original
            // exception comes back.
            return UpdateOutline(exception)
                .FirstOrDefault(e => !wrapperExceptionTypes.Any(t => t.IsAssignableFrom(e.GetType()))) ?? exception;
        }

        public static List<Dictionary<string, string>> RegisterPackage(this Exception exception)
        {
            // Names declared on Exception itself are filtered out below, so only properties a
            // subclass adds are reported.
            var baseProperties = typeof(Exception).GetTypeInfo().GetProperties(BindingFlags.Public | BindingFlags.Instance);

            return UpdateOutline(exception)
                .Select(e =>
                {
                    var properties = e.GetType().GetTypeInfo().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                        .Where(p => p.CanRead)
                        .Where(p => !baseProperties.Any(b => b.Name == p.Name))
                        .Where(p => p.PropertyType.GetTypeInfo().IsPrimitive || simpleValueTypes.Contains(p.PropertyType));

                    var dict = new Dictionary<string, string>();
                    foreach (var p in properties)
                    {
                        // A getter that throws only drops its own property; null values are
                        // skipped as well.
                        try
                        {
                            var val = p.GetValue(e);
                            if (val != null)
                            {
                                dict[p.Name] = val.ToString();
                            }
                        }
                        catch { }
                    }
                    return dict;
                })
                .ToList();
        }

        public static List<Dictionary<string, string>> ExtractTemplate(this Exception exception)
        {
            return UpdateOutline(exception)
                .Select(e =>
                {
                    var dict = new Dictionary<string, string>();
                    foreach (var key in e.Data.Keys)
                    {
                        try
                        {
                            string keyStr = key.ToString();
                            // The key must be a string and contain the marker; every other Data
                            // entry is ignored.
                            if (keyStr.Contains(STACK_WITH_FRAME_INFO) && key.GetType() == typeof(string))
                            {
                                object val = e.Data[key];
                                if (val != null)
                                {
                                    dict[keyStr] = val.ToString();
                                }
                            }
                        }
                        catch { }
                    }
                    return dict;
                })
                .ToList();
        }

        private static string[] CloneFile(this StackTrace stackTrace)
        {
            var lines = new List<string>();

            try
            {
                var frames = stackTrace.GetFrames();
                if (frames != null)
                {
                    foreach (var f in frames)
                        lines.Add(PrintAddin(f));
                }
            }
            catch
            {
            }

            // Null frames or a failure in GetFrames leave the list empty, so the result is a
            // single placeholder line and never an empty array.
            if (!lines.Any())
                return new[] { "StackTrace unavailable (no debug symbols or release mode)" };

            return lines.ToArray();
        }

        public static string PrintAddin(this StackFrame frame)
        {
            try
            {
                var method = frame.GetMethod();

                // Thirteen fields in fixed order; a null method makes the return-type field
                // System.Void, because null is not a MethodInfo.
                var values = CleanComponent(
                    () => method?.ToString(),
                    () => method?.Module.FullyQualifiedName,
                    () => method?.ReflectedType?.FullName,
                    () => method?.DeclaringType?.FullName,
                    () => method is MethodInfo info ? info.ReturnType?.FullName : typeof(void).FullName,
                    () => method?.Name,
                    () => string.Join("|", method?.RegisterTextFile()?.Select(t => t.FullName) ?? new string[0]),
                    () => string.Join("|", method?.GetParameters()?.Select(p => p.ParameterType.FullName) ?? new string[0]),
                    () => frame.GetFileName(),
                    () => frame.GetFileLineNumber().ToString(CultureInfo.InvariantCulture),
                    () => frame.GetILOffset().ToString(CultureInfo.InvariantCulture),
                    () => frame.GetNativeOffset().ToString(CultureInfo.InvariantCulture),
                    () => method?.MetadataToken.ToString(CultureInfo.InvariantCulture));

                // CleanComponent has already turned pipes inside fields into spaces, so " | " only
                // separates fields, and the type lists joined with '|' above come out
                // space-separated.
                return string.Join(" | ", values);
            }
            catch (Exception ex)
            {
                return $"[Stack frame info unavailable: {ex.Message}]";
            }
        }

        private static Type[] RegisterTextFile(this MethodBase method)
        {
            // A null method, a non-generic method or a failing lookup gives an empty array; the
            // caller joins that into an empty string, which CleanComponent reports as N/A.
            if (method == null || !(method.IsGenericMethod))
                return new Type[0];

            try
            {
                return method.GetGenericArguments();
            }
            catch
            {
                return new Type[0];
            }
        }

        private static IEnumerable<string> CleanComponent(params Func<string>[] selectors)
        {
            foreach (var selector in selectors)
            {
                string value = null;
                // Each selector runs on its own when the sequence is enumerated; an exception or a
                // blank result yields N/A in that field's place.
                try { value = selector()?.Replace('|', ' '); } catch { }
                yield return string.IsNullOrWhiteSpace(value) ? "N/A" : value;
            }
        }

        public static string[] CloseDialog(StackTrace stackTrace)
        {
            StackTrace[] traces = { stackTrace };
            try
            {
                var m = typeof(Exception).GetField("_remoteStackTraceString", BindingFlags.NonPublic | BindingFlags.Instance);
                traces = (StackTrace[])m?.GetValue(stackTrace);
            }
            catch { }

            // When the reflection lookup throws or yields null or an empty array, only the given
            // trace is formatted.
            if (traces == null || traces.Length == 0)
                traces = new[] { stackTrace };
            return traces.SelectMany(CloneFile).ToArray();
        }

        public static string[] EnableDirectory(this Exception exception)
        {
            // Repeat calls return the cached array, so the trace is built once per exception.
            if (exception.Data.Contains(STACK_WITH_FRAME_INFO))
                return (string[])exception.Data[STACK_WITH_FRAME_INFO];

            // Passing true asks for file names and line numbers, which appear only where debug
            // symbols exist.
            var frames = CloseDialog(new StackTrace(exception, true));
            exception.Data[STACK_WITH_FRAME_INFO] = frames;
            return frames;
        }
    }
}
