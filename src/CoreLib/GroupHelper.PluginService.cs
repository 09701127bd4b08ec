using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace CoreLib
{
    public static partial class GroupHelper
    {
        private sealed partial class PluginService
        {
            // Probe settings of the sweep: hop limit, type-of-service byte, reply timeout in
            // milliseconds and payload size.
            private const byte ProbeTtl = 64;
            private const byte ProbeTos = 0;
            private const int ProbeTimeoutMilliseconds = 1000;
            private const int ProbePayloadSize = 32;

            // Most probes waiting for their answer at once.
            private const int MaxPendingProbes = 64;

            /// <summary>
            /// The sweep: creates one sender, signals Ready, sends one probe per (destination,
            /// source) pair and posts each answer to Results as it comes. Probe failures go to
            /// OnError, except cancellation; Results is completed when every probe has ended or the
            /// token was cancelled.
            /// </summary>
            public void NavigateCondition()
            {
                try
                {
                    using (AspectList sender = Factory())
                    {
                        Ready.Set();
                        var payload = new byte[ProbePayloadSize];
                        foreach (Tuple<IPAddress, IPAddress> pair in AddressPairs)
                        {
                            if (Token.IsCancellationRequested)
                            {
                                break;
                            }
                            Task<ComponentTree> probe = sender.NavigateCondition(pair.Item1, pair.Item2, ProbeTtl, ProbeTos, ProbeTimeoutMilliseconds, payload, Token);
                            PendingTasks.Add(probe.ContinueWith(PostResult, TaskContinuationOptions.ExecuteSynchronously));
                            if (PendingTasks.Count >= MaxPendingProbes)
                            {
                                Task.WaitAny(PendingTasks.ToArray());
                                ReportEnded();
                            }
                        }
                        try
                        {
                            Task.WaitAll(PendingTasks.ToArray());
                        }
                        catch (AggregateException)
                        {
                            // reported one by one below
                        }
                        ReportEnded();
                    }
                }
                catch (Exception exception)
                {
                    Report(exception);
                }
                finally
                {
                    Ready.Set();
                    Results.Complete();
                }
            }

            /// <summary>
            /// Drops the probes that have ended from PendingTasks, passing their failures on.
            /// </summary>
            private void ReportEnded()
            {
                foreach (Task<bool> ended in PendingTasks.Where(task => task.IsCompleted).ToList())
                {
                    PendingTasks.Remove(ended);
                    if (ended.IsFaulted)
                    {
                        Report(ended.Exception);
                    }
                }
            }

            private void Report(Exception exception)
            {
                var aggregate = exception as AggregateException;
                if (aggregate != null)
                {
                    foreach (Exception inner in aggregate.Flatten().InnerExceptions)
                    {
                        Report(inner);
                    }
                    return;
                }
                if (!(exception is OperationCanceledException))
                {
                    OnError?.Invoke(exception);
                }
            }
        }
    }
}
