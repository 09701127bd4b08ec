using System;
using System.IO;

namespace CoreLib
{
    /// <summary>
    /// Value encodings of the .pp2 file: strings, sample times and latencies.
    /// </summary>
    internal static class ComponentToken
    {
        internal static class OutlineSettings
        {
            /// <summary>
            /// Latency written for the samples a host record is padded with.
            /// </summary>
            internal static readonly short childUserData = ExtractTemplate(LatencyValue.NotMeasured);
        }

        /// <summary>
        /// Writes a length-prefixed UTF-8 string; null is written as an empty string.
        /// </summary>
        internal static void RegisterPackage(BinaryWriter captionInstance, string uriPosition)
        {
            captionInstance.Write(uriPosition ?? string.Empty);
        }

        internal static string AllocateSolution(BinaryReader captionInstance)
        {
            return captionInstance.ReadString();
        }

        /// <summary>
        /// A sample time is stored as an OLE Automation date of the saving machine's wall-clock
        /// time; the file's TimeOffset (minutes east of UTC) turns it back into UTC.
        /// </summary>
        internal static double UpdateOutline(DateTime captionInstance)
        {
            DateTime utc = captionInstance.Kind == DateTimeKind.Local ? captionInstance.ToUniversalTime() : captionInstance;
            return utc.Add(TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow)).ToOADate();
        }

        internal static DateTime NavigateCondition(double captionInstance, int uriPosition)
        {
            return DateTime.SpecifyKind(DateTime.FromOADate(captionInstance).AddMinutes(-uriPosition), DateTimeKind.Utc);
        }

        /// <summary>
        /// Whole milliseconds, capped at short.MaxValue. The sentinel latencies (NotMeasured ..
        /// Unknown) become -1 .. -5; any other negative or NaN is stored as Lost.
        /// </summary>
        internal static short ExtractTemplate(float captionInstance)
        {
            if (captionInstance >= 0)
                return captionInstance >= short.MaxValue ? short.MaxValue : (short)captionInstance;

            float code = captionInstance - LatencyValue.NotMeasured;
            if (float.IsNaN(code) || code < 0 || code > LatencyValue.Unknown - LatencyValue.NotMeasured || code != (int)code)
                code = LatencyValue.Lost - LatencyValue.NotMeasured;
            return (short)(-1 - (int)code);
        }

        internal static float CloneFile(short captionInstance)
        {
            if (captionInstance >= 0)
                return captionInstance;
            return LatencyValue.NotMeasured + (-1 - captionInstance);
        }
    }
}
