using System.Diagnostics;

namespace Seldevel.Logging
{
    /// <summary>
    /// Server log lines (the ping server's cloud calls), written through System.Diagnostics.Trace.
    /// </summary>
    public static class Logger
    {
        public static void Info(string message)
        {
            Trace.TraceInformation(message);
        }

        public static void Error(string message)
        {
            Trace.TraceError(message);
        }
    }

    /// <summary>
    /// The name the hub calls of the ping server log errors under.
    /// </summary>
    public static class LogWrapper
    {
        public static void Error(string message)
        {
            Logger.Error(message);
        }
    }
}
