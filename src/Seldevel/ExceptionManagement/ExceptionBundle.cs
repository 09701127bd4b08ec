using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using CoreLib;
using Newtonsoft.Json;

namespace Seldevel.ExceptionManagement
{
    /// <summary>
    /// What the exception log and the cloud keep of one exception: its type, message, a hash of its
    /// stack trace, when it occurred and the ID the cloud knows it by. Exceptions thrown from the
    /// same place (same types and stack traces along the chain) get the same hash.
    /// </summary>
    public class ExceptionBundle
    {
        [JsonConstructor]
        public ExceptionBundle()
        {
        }

        public ExceptionBundle(Exception exception)
        {
            ExceptionType = exception.GetType().FullName;
            DisplayMessage = exception.Message;
            StackTraceHash = HashStackTrace(exception);
            DateTimeOccured = DateTime.UtcNow;
        }

        public string ExceptionType { get; set; }

        public string DisplayMessage { get; set; }

        public string StackTraceHash { get; set; }

        public DateTime DateTimeOccured { get; set; }

        public long CloudID { get; set; }

        public bool WasServiceBoundaryException { get; set; }

        public string ToJson(Formatting formatting)
        {
            return JsonConvert.SerializeObject(this, formatting);
        }

        private static string HashStackTrace(Exception exception)
        {
            // The whole chain counts (inner exceptions and each branch of an AggregateException),
            // each with its type, so equal traces of different exceptions stay apart.
            var text = string.Join("\n", exception.UpdateOutline().Select(e => e.GetType().FullName + "\n" + e.StackTrace));
            using (var sha = SHA256.Create())
                return Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(text)));
        }
    }
}
