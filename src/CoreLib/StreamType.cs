/*
 * Runs a background loop that wakes every 30 seconds, or sooner when the shared wake event is set,
 * and passes each collector from the provider delegate to UpdateOutline. UpdateOutline first picks
 * a cutoff time. Under a Free license the cutoff keeps about the newest 1000 sample sets;
 * otherwise it follows the oldest LoadedTo of requests made in the last two minutes. It then hands
 * sample sets before that point to PrintMemory, and routes that nothing still refers to go to
 * ExtractTemplate. Exceptions go to the error callback, so the loop keeps running.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.Controller;
using Seldevel.Licensing;

namespace CoreLib
{
	class StreamType
	{
		/// <summary>
		/// Upper bound on the wait between passes; a Set on the wake event starts a pass sooner.
		/// </summary>
		private const double CheckIntervalSeconds = 30.0;
		private const double RequestExpirySeconds = 2.0 * 60;
		/// <summary>
		/// Default look-back for the cutoff, used when no live requests remain or a Free license
		/// has no sample sets.
		/// </summary>
		private const double RetentionSeconds = 10.0 * 60;

		private readonly AutoResetEvent wakeEvent;
		private readonly Func<ViewInvoker[]> getCollectors;
		private readonly CancellationTokenSource cancellation;
		private readonly Func<LicenseStatusMode> getLicenseStatus;
		private readonly Action<Exception> onError;
		private readonly Task worker;

		public StreamType(CancellationTokenSource cancellationSource, AutoResetEvent wakeSignal, Action<Exception> errorHandler, Func<LicenseStatusMode> licenseStatusProvider, Func<ViewInvoker[]> collectorsProvider)
		{
			cancellation = cancellationSource;
			wakeEvent = wakeSignal;
			getCollectors = collectorsProvider;
			getLicenseStatus = licenseStatusProvider;
			onError = errorHandler;

			// All fields are assigned before the worker starts because Run reads them at once;
			// LongRunning asks for a dedicated thread since the loop blocks for as long as it
			// runs.
			worker = Task.Factory.StartNew(Run,
										TaskCreationOptions.LongRunning);
		}

		void Run()
		{
			Utils.FunctionSiteBitmapScope.NavigateCondition(StubToken.NavigateCondition(88735));
			// Cancellation is also checked right after the wait, so a cancel during the
			// up-to-30-second wait ends the loop without one more pass.
			while (!cancellation.IsCancellationRequested)
			{
				wakeEvent.WaitOne(TimeSpan.FromSeconds(CheckIntervalSeconds));

				try
				{
					if (cancellation.IsCancellationRequested)
					{
						break;
					}

					var collectors = getCollectors();
					for (int i = 0; i < collectors.Length; i++)
					{
                        var collector = collectors[i];
                        UpdateOutline(collector);
                    }
				}
				catch (Exception ex)
				{
					onError(ex);
				}
			}
		}

		public void UpdateOutline(ViewInvoker collector)
		{
			try
			{
                DirectoryHelper traceInfo = null;
                if (collector.Status != CollectorStatus.Running)
                {
                    return;
                }

                // TryEnter does not wait, so a collector whose Entities is locked elsewhere is
                // skipped until a later pass; the inner lock statements re-enter the same monitor
                // on this thread, and the finally releases this outer hold.
                if (!Monitor.TryEnter(collector.Entities))
                {
                    return;
                }

                try
                {
                    var lastTime = DateTime.UtcNow - TimeSpan.FromSeconds(RetentionSeconds);

                    // With 1500 sample sets, the entry at index 500 is marked IsStartTrace and its
                    // SearchPane time becomes the cutoff, and ClearSymbol gets that time minus one
                    // second. With 1 to 1000 sets the cutoff is the first set's TraceDatime.
                    // Pending requests in axt are discarded either way.
                    if (getLicenseStatus() == LicenseStatusMode.Free)
                    {
                        lock (collector.Entities)
                        {
                            if (collector.Entities.SampleSets.Count() > 1000)
                            {
                                traceInfo = collector.Entities.SampleSets.ShowStore[collector.Entities.SampleSets.Count() - 1000];
                                if (!traceInfo.IsStartTrace)
                                {
                                    traceInfo.IsStartTrace = true;
                                }

                                lastTime = collector.Entities.SampleSets.SearchPane[collector.Entities.SampleSets.Count() - 1000];

                                collector.RegisterPackage.ClearSymbol(collector.Entities, collector.Hosts,
                                                Utils.SolutionManagerBitmapScope.CloneFile(0L), lastTime - TimeSpan.FromSeconds(1));
                            }
                            else if (collector.Entities.SampleSets.Count() > 0)
                            {
                                lastTime = collector.Entities.SampleSets.ShowStore[0].TraceDatime;
                            }
                        }

                        lock (collector.axt)
                        {
                            collector.axt.Clear();
                        }
                    }
                    else
                    {
                        // Requests older than two minutes by DateRequested are removed, and the
                        // cutoff becomes the smallest LoadedTo among the rest, so it never passes
                        // any remaining request's LoadedTo.
                        lock (collector.axt)
                        {
                            var loadedCount = collector.axt.RemoveAll((request) => DateTime.UtcNow - request.DateRequested > TimeSpan.FromSeconds(RequestExpirySeconds));

                            if (collector.axt.Count > 0)
                            {
                                lastTime = (collector.axt.Min(tx => tx.LoadedTo));
                            }
                            else
                            {
                                lastTime = DateTime.UtcNow - TimeSpan.FromSeconds(RetentionSeconds);
                            }
                        }
                    }

                    lock (collector.Entities)
                    {
                        var lastMatchIdx = collector.Entities.SampleSets.GenerateStub(lastTime);
                        // A negative result is complemented and reduced by one: for -4, ~(-4) - 1
                        // = 2; a result of -1 gives -1, which skips the PrintMemory step.
                        if (lastMatchIdx < 0)
                        {
                            lastMatchIdx = ~lastMatchIdx - 1;
                            if (lastMatchIdx == collector.Entities.SampleSets.Count)
                            {
                                return;
                            }
                        }

                        if (lastMatchIdx > -1)
                        {
                            // Walks back to the nearest entry with a nonzero DbID and IsComplete
                            // set, stopping at index 0 even if that entry does not qualify.
                            while (lastMatchIdx > 0)
                            {
                                traceInfo = collector.Entities.SampleSets.ShowStore[lastMatchIdx];
                                if (traceInfo.DbID != 0 && traceInfo.IsComplete)
                                {
                                    break;
                                }

                                --lastMatchIdx;
                            }

                            collector.Entities.SampleSets.PrintMemory(0, lastMatchIdx);
                        }

                        lock (collector.aws)
                        {
                            // ToList iterates over a snapshot, so a change ExtractTemplate makes
                            // to AllocateSolution does not disturb the loop. A route with nonzero
                            // DbID goes to ExtractTemplate only when no sample set's
                            // NavigateCondition and no aws entry equals it by ==.
                            foreach (var tv in collector.Entities.Routes.AllocateSolution.ToList())
                            {
                                if (tv.DbID != 0)
                                {
                                    bool contains = false;

                                    foreach (var res in collector.Entities.SampleSets.ShowStore)
                                    {
                                        if (tv == res.NavigateCondition)
                                        {
                                            contains = true;
                                            break;
                                        }
                                    }

                                    if (!contains)
                                    {
                                        foreach (var res in collector.aws)
                                        {
                                            if (tv == res)
                                            {
                                                contains = true;
                                                break;
                                            }
                                        }
                                    }

                                    if (!contains)
                                    {
                                        if (tv.DbID != 0)
                                        {
                                            collector.Entities.Routes.ExtractTemplate(tv);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(collector.Entities);
                }
            }
			catch (Exception ex)
			{
				// Errors here go to the same callback as Run's, so one failing collector does not
				// stop the others in the pass.
				onError(ex);
			}
		}
	}
}
