/*
 * Imports a legacy workspace on a background task. Each pending target becomes a collector on the
 * ping server, then each pending summary is rebuilt from those collectors and its time graphs are
 * linked. Finally, collectors whose targets were not paused are started. The work starts only when
 * ImportTask or BatchTask is first read, and it drains the queues filled by the constructor.
 * Progress, per-target failures and completion or cancellation are reported through the four
 * events, and the finished DirectorySet is the task result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Seldevel.Common;
using Seldevel.ViewModel;
using Seldevel.Model;
using Seldevel.Controller;
using Seldevel.Persistence;
using Seldevel.Licensing;

namespace CoreLib
{
	/// <summary>
	/// Holds one import run; its queues are consumed as it runs, so each instance imports its
	/// workspace once.
	/// </summary>
	public class AssistantLayout : Domain
	{
		private readonly string workspaceDirectory;
		/// <summary>
		/// Drained front to back by ImportWorkspace, so targets are handled in the order the
		/// workspace info lists them, and summaries only after every target.
		/// </summary>
		private readonly Queue<DialogHelper> pendingTargets;
		private readonly Queue<CollectorState> pendingSummaries;
		private readonly IPingServer pingServer;
		/// <summary>
		/// When set, a target whose workspace data file can be read is restored from that file
		/// instead of starting a new trace.
		/// </summary>
		private readonly bool addToLastWorkspace;
		private Lazy<Task<DirectorySet>> importTask;
		private int count;
		/// <summary>
		/// Cancelling this source stops both loops before the next item and cancels a running file
		/// load through its progress info.
		/// </summary>
		private CancellationTokenSource cancelToken = new CancellationTokenSource();
		/// <summary>
		/// Number of targets already processed, failed or not; ReportProgress adds one to show the
		/// current target's position.
		/// </summary>
		private int importedTargetCount;
		private ClientEventArgs registerPackage;
		private ErrorHandler allocateSolution;
		private ClientToken navigateCondition;
		private MessageHandler updateOutline;
		private string lastStatusMessage;

		public AssistantLayout(string serverUniqueID, LegacyWorkspaceState newWorkspaceInfo, IPingServer server, bool addToLastWorkspace)
		{
			pingServer = server;
			workspaceDirectory = serverUniqueID;
			// Count is the total shown in progress text; nothing in this class changes it
			// afterwards.
			Count = newWorkspaceInfo.Targets.Count();
			pendingTargets = new Queue<DialogHelper>(newWorkspaceInfo.Targets);
			pendingSummaries = new Queue<CollectorState>(newWorkspaceInfo.Summaries);
			this.addToLastWorkspace = addToLastWorkspace;

			// Lazy defers StartImport until Value is read, and its default thread-safe mode runs
			// it once even if several threads read Value together.
			ImportTask = new Lazy<Task<DirectorySet>>(StartImport);
		}

		public Lazy<Task<DirectorySet>> ImportTask
		{
			get => importTask;
			private set => importTask = value;
		}

		/// <summary>
		/// Reading this starts the import if it has not started yet.
		/// </summary>
		public Task BatchTask
		{
			get => ImportTask.Value;
		}

		public int Count
		{
			get => count;
			set => count = value;
		}

		public event ClientEventArgs RegisterPackage
		{
			// Lock-free subscribe: the combined delegate is stored only if the field still holds
			// the value read. If another thread changed it in between, CompareExchange returns the
			// newer value and the loop retries with it. The other accessors below follow the same
			// pattern with Combine or Remove.
			add
			{
				ClientEventArgs _tmp = registerPackage;
				ClientEventArgs _oldValue;
				do
				{
					_oldValue = _tmp;
					ClientEventArgs _newValue = (ClientEventArgs)System.Delegate.Combine(_oldValue, value);
					_tmp = System.Threading.Interlocked.CompareExchange(ref registerPackage, _newValue, _oldValue);
				}
				while ((object)_tmp != (object)_oldValue);
			}
			remove
			{
				ClientEventArgs _tmp = registerPackage;
				ClientEventArgs _oldValue;
				do
				{
					_oldValue = _tmp;
					ClientEventArgs _newValue = (ClientEventArgs)System.Delegate.Remove(_oldValue, value);
					_tmp = System.Threading.Interlocked.CompareExchange(ref registerPackage, _newValue, _oldValue);
				}
				while ((object)_tmp != (object)_oldValue);
			}
		}

		public event ErrorHandler AllocateSolution
		{
			add
			{
				ErrorHandler _tmp = allocateSolution;
				ErrorHandler _oldValue;
				do
				{
					_oldValue = _tmp;
					ErrorHandler _newValue = (ErrorHandler)System.Delegate.Combine(_oldValue, value);
					_tmp = System.Threading.Interlocked.CompareExchange(ref allocateSolution, _newValue, _oldValue);
				}
				while ((object)_tmp != (object)_oldValue);
			}
			remove
			{
				ErrorHandler _tmp = allocateSolution;
				ErrorHandler _oldValue;
				do
				{
					_oldValue = _tmp;
					ErrorHandler _newValue = (ErrorHandler)System.Delegate.Remove(_oldValue, value);
					_tmp = System.Threading.Interlocked.CompareExchange(ref allocateSolution, _newValue, _oldValue);
				}
				while ((object)_tmp != (object)_oldValue);
			}
		}

		public event ClientToken NavigateCondition
		{
			add
			{
				ClientToken _tmp = navigateCondition;
				ClientToken _oldValue;
				do
				{
					_oldValue = _tmp;
					ClientToken _newValue = (ClientToken)System.Delegate.Combine(_oldValue, value);
					_tmp = System.Threading.Interlocked.CompareExchange(ref navigateCondition, _newValue, _oldValue);
				}
				while ((object)_tmp != (object)_oldValue);
			}
			remove
			{
				ClientToken _tmp = navigateCondition;
				ClientToken _oldValue;
				do
				{
					_oldValue = _tmp;
					ClientToken _newValue = (ClientToken)System.Delegate.Remove(_oldValue, value);
					_tmp = System.Threading.Interlocked.CompareExchange(ref navigateCondition, _newValue, _oldValue);
				}
				while ((object)_tmp != (object)_oldValue);
			}
		}

		public event MessageHandler UpdateOutline
		{
			add
			{
				MessageHandler _tmp = updateOutline;
				MessageHandler _oldValue;
				do
				{
					_oldValue = _tmp;
					MessageHandler _newValue = (MessageHandler)System.Delegate.Combine(_oldValue, value);
					_tmp = System.Threading.Interlocked.CompareExchange(ref updateOutline, _newValue, _oldValue);
				}
				while ((object)_tmp != (object)_oldValue);
			}
			remove
			{
				MessageHandler _tmp = updateOutline;
				MessageHandler _oldValue;
				do
				{
					_oldValue = _tmp;
					MessageHandler _newValue = (MessageHandler)System.Delegate.Remove(_oldValue, value);
					_tmp = System.Threading.Interlocked.CompareExchange(ref updateOutline, _newValue, _oldValue);
				}
				while ((object)_tmp != (object)_oldValue);
			}
		}

		public CancellationTokenSource CancelToken
		{
			get => cancelToken;
			private set => cancelToken = value;
		}

		public string LastStatusMessage
		{
			get => lastStatusMessage;
			private set => lastStatusMessage = value;
		}

		/// <summary>
		/// Turns a server progress event into a status line and forwards it. With StatusMessage
		/// set, the text gets the target position, the total, the target name and the message. For
		/// the third of five targets, importedTargetCount is 2, so the position shown is 3 of 5.
		/// </summary>
		private void ReportProgress(IProgressChangedEventArgs progress, string targetName)
		{
			string text = progress.StatusMessage;
			if (text != null)
			{
				text = string.Format(StubToken.NavigateCondition(4513), importedTargetCount + 1, Count, targetName, progress.StatusMessage);
			}
			// A null message leaves LastStatusMessage and UpdateOutline untouched, but
			// NavigateCondition below is still raised with the percentage and a null
			// StatusMessage.
			if (text != null)
			{
				LastStatusMessage = text;
				// Each handler field is copied to a local first, so an unsubscribe on another
				// thread cannot null it between the check and the call.
				var evt3 = updateOutline;
				evt3?.Invoke(text);
			}
			var evt4 = navigateCondition;
			evt4?.Invoke(new ProgressChangedEventArgs()
			{
				StatusMessage = text,
				ProgressPercent = progress.ProgressPercent
			});
		}

		/// <summary>
		/// Runs on the thread pool through StartImport. All targets go first, because summaries and
		/// time graphs look up collectors among ImportTargetResults, and collectors are started
		/// only at the end. On cancellation it raises RegisterPackage and returns the partial
		/// result without starting any collector.
		/// </summary>
		private DirectorySet ImportWorkspace()
		{
			DirectorySet result = new DirectorySet();
			while (this.pendingTargets.Count > 0)
			{
				bool flag = this.CancelToken.IsCancellationRequested;
				if (flag)
				{
					ClientEventArgs registerPackage = this.registerPackage;
					registerPackage?.Invoke(StubToken.NavigateCondition(4586));
					return result;
				}
				// If cancellation lands after the check above, this throws, and the exception
				// leaves the import task instead of a partial result being returned.
				CancellationToken cancellationToken = this.CancelToken.Token;
				cancellationToken.ThrowIfCancellationRequested();
				DialogHelper target = this.pendingTargets.Dequeue();
				// ImportTarget does not throw: a failure comes back as a ServerToken carrying the
				// exception, which is kept in the result and reported through AllocateSolution.
				ServerToken tr = this.ImportTarget(target);
				this.importedTargetCount++;
				result.ImportTargetResults.Add(tr);
				bool flag2 = tr.Exception != null;
				if (flag2)
				{
					ErrorHandler allocateSolution = this.allocateSolution;
					allocateSolution?.Invoke(VectorContext.NavigateCondition(StubToken.NavigateCondition(4619), tr.LegacyTarget.TargetName), tr.Exception);
				}
			}
			this.pingServer.GetRunningSquad();
			while (this.pendingSummaries.Count > 0)
			{
				bool flag3 = this.CancelToken.IsCancellationRequested;
				if (flag3)
				{
					ClientEventArgs registerPackage2 = this.registerPackage;
					registerPackage2?.Invoke(StubToken.NavigateCondition(4586));
					return result;
				}
				CancellationToken cancellationToken2 = this.CancelToken.Token;
				cancellationToken2.ThrowIfCancellationRequested();
				CollectorState sum = this.pendingSummaries.Dequeue();
				ISummary summary;
				// AllTargets equal to 1 reuses the server's all-targets summary and adds no hosts
				// to it below; any other value creates a new summary with the legacy caption.
				bool flag4 = sum.AllTargets == 1;
				if (flag4)
				{
					summary = this.pingServer.GetAllTargetsSummary();
				}
				else
				{
					summary = this.pingServer.CreateNewSummary(sum.SummaryCaption);
				}
				DiskFactory sumT = new DiskFactory()
				{
					Summary = summary,
					LegacySummary = sum
				};
				result.ImportSummaryResults.Add(sumT);
				foreach (CommandLoader item in sum.Targets)
				{
					CommandLoader summaryTarget = item;
					// Summary targets are matched to imported targets by TargetID against
					// UniqueID. A target with no match, or whose import failed, has no collector
					// and is left out of SummaryItems.
					ServerToken sts = result.ImportTargetResults.FirstOrDefault((ServerToken t) => {
						return t.LegacyTarget.UniqueID == summaryTarget.TargetID;
					});
					ICollector collector;
					bool flag5 = sts == null;
					if (flag5)
					{
						collector = null;
					}
					else
					{
						collector = sts.Collector;
					}
					ICollector tc = collector;
					bool flag6 = tc != null;
					if (flag6)
					{
						bool flag7 = sum.AllTargets != 1;
						if (flag7)
						{
							summary.AddHost(tc.CollectorID, tc.TargetHost.HostID);
						}
						sumT.SummaryItems.Add(ValueTuple.Create(tc, tc.TargetHost));
					}
				}
			}
			// Time graphs are linked only after every summary exists. A time graph's HostID is
			// looked up among the targets of all summaries, not just this one, and the first match
			// gives the target ID used to find the collector.
			foreach (DiskFactory d in result.ImportSummaryResults)
			{
				foreach (ConnectionStack item in d.LegacySummary.TimeGraphs)
				{
					ConnectionStack timeGraph = item;
					string targetId = result.ImportSummaryResults.SelectMany(s => s.LegacySummary.Targets).FirstOrDefault(t => {
						return t.HostID == timeGraph.HostID;
					}).TargetID;
					bool flag8 = targetId != null;
					if (flag8)
					{
						ServerToken sts = result.ImportTargetResults.FirstOrDefault((ServerToken t) => {
							return t.LegacyTarget.UniqueID == targetId;
						});

						bool flag9 = sts?.Collector != null;
						if (flag9)
						{
							d.VisibleTimeGraphs.Add(ValueTuple.Create(sts.Collector, sts.Collector.TargetHost));
						}
					}
				}
			}
			// Only targets that imported successfully and were not marked paused are started;
			// paused ones keep their collector but stay stopped.
			foreach (ServerToken sts in result.ImportTargetResults.Where(sa => sa.Collector != null && !sa.LegacyTarget.TargetPaused))
			{
				sts.Collector.Start();
			}
			// Raised with the completion message only when both queues ran to the end.
			ClientEventArgs registerPackage3 = this.registerPackage;
			registerPackage3?.Invoke(StubToken.NavigateCondition(4656));

			return result;
		}
		/// <summary>
		/// Creates the collector for one legacy target, either by loading its saved data file or by
		/// starting a new trace, then switches it to local persistence. Every exception, including
		/// cancellation, is caught and returned in the ServerToken in place of a collector.
		/// </summary>
		private ServerToken ImportTarget(DialogHelper target)
		{
			try
			{
				ICollector collector = null;
				string loaderId = target.NavigateCondition();
				// Removes any existing session under the target's loader ID first; a failure here
				// is ignored so the import of the target goes on.
				try
				{
					string deleteSesResult = this.pingServer.DeleteSession(loaderId);
				}
				catch
				{
				}
				string sessName = ProjectResolver.NavigateCondition(target.IP, StubToken.NavigateCondition(1743), target.TargetName);
				// A null workspace directory or data file name becomes an empty string before the
				// path is built.
				string dataFile = ProjectResolver.NavigateCondition(this.workspaceDirectory ?? string.Empty, StubToken.NavigateCondition(4687), target.WorkspaceDataFile ?? string.Empty);
				byte[] file = null;
				IPAddress ip;
				string trceId;
				TimeSpan timeSpan = default(TimeSpan);
				bool flag = this.addToLastWorkspace;
				// The && short-circuits, so the data file is read only when addToLastWorkspace is
				// set; a false result falls through to a new trace.
				bool flag2 = flag && Utils.FormContextBitmapScope.RegisterTextFile(dataFile, ref file);
				if (flag2)
				{
					IProgressInfo progInfo = this.pingServer.CreateProgressInfo();
					// Loader progress for this target is forwarded with the target name through
					// ReportProgress.
					progInfo.ProgressChanged += delegate(IProgressChangedEventArgs args)
					{
						this.ReportProgress(args, target.TargetName);
					};
					// While LoadPP2 runs, cancelling CancelToken cancels the loader through
					// progInfo. The registration is disposed in finally, so later cancels no
					// longer reach it.
					CancellationTokenRegistration tcr = CancelToken.Token.Register(delegate
					{
						progInfo?.Cancel();
					});
					try
					{
						string tid = this.pingServer.LoadPP2(file, progInfo.LoaderID, -1, true, loaderId, sessName, false);
						// Clearing progInfo makes the cancel callback do nothing if it fires after
						// the load has returned.
						progInfo = null;
						CancellationToken cancelToken = CancelToken.Token;
						cancelToken.ThrowIfCancellationRequested();
						collector = this.pingServer.GetCollectorByID(tid);
					}
					finally
					{
						tcr.Dispose();
					}
				}
				else
				{
					// A malformed IP throws here and ends up as the target's Exception.
					ip = IPAddress.Parse(target.IP);
					// timeSpan is filled in by this call before it is passed to CreateNewTrace.
					MethodLayout.NavigateCondition(ref timeSpan);
					trceId = this.pingServer.CreateNewTrace(sessName, ip, target.Dns, null, timeSpan, loaderId,
						false);
					collector = this.pingServer.GetCollectorByID(trceId);
				}
				// Checked again so that a cancel during either branch yields a cancellation
				// failure instead of a collector.
				CancellationToken cancelToken2 = CancelToken.Token;
				cancelToken2.ThrowIfCancellationRequested();
				Task persistTask = collector.SetPersistenceMode(SessionPersistenceMode.PersistLocally);
				return new ServerToken()
				{
					LegacyTarget = target,
					Collector = collector
				};
			}
			catch (Exception ex)
			{
				// Exception is set and Collector is left null, so the summary and start phases
				// skip this result.
				return new ServerToken()
				{
					LegacyTarget = target,
					Exception = ex
				};
			}
		}

		/// <summary>
		/// Wraps the import in Task.Run so the caller's thread is not blocked; it is reached only
		/// through the Lazy.
		/// </summary>
		private Task<DirectorySet> StartImport()
		{
			return Task.Run(() => RunImport());
		}

		private DirectorySet RunImport()
		{
			return ImportWorkspace();
		}
	}

	/// <summary>
	/// Result of one import: one ServerToken per dequeued target, in processing order, and one
	/// DiskFactory per summary processed.
	/// </summary>
	public class DirectorySet
	{
		private List<ServerToken> importTargetResults = new List<ServerToken>();
		private List<DiskFactory> importSummaryResults = new List<DiskFactory>();
		public List<ServerToken> ImportTargetResults
		{
			get => importTargetResults;
			private set => importTargetResults = value;
		}

		public List<DiskFactory> ImportSummaryResults
		{
			get => importSummaryResults;
			private set => importSummaryResults = value;
		}
	}

	/// <summary>
	/// Outcome for one legacy target; ImportTarget sets either Collector or Exception, not both.
	/// </summary>
	public class ServerToken
	{
		private DialogHelper legacyTarget;
		private ICollector collector;
		private Exception exception;
		private List<IHost> visibleTimeGraphs = new List<IHost>();
		public DialogHelper LegacyTarget
		{
			get => legacyTarget;
			set => legacyTarget = value;
		}

		public ICollector Collector
		{
			get => collector;
			set => collector = value;
		}

		public Exception Exception
		{
			get => exception;
			set => exception = value;
		}

		public List<IHost> VisibleTimeGraphs
		{
			get => visibleTimeGraphs;
			private set => visibleTimeGraphs = value;
		}
	}

	/// <summary>
	/// Rebuilt summary for one legacy summary. SummaryItems holds the collector and host of each
	/// imported summary target, and VisibleTimeGraphs holds those picked from the legacy time
	/// graphs.
	/// </summary>
	public class DiskFactory
	{
		private CollectorState legacySummary;
		private ISummary summary;
		private List<(ICollector, IHost)> summaryItems = new List<(ICollector, IHost)>();
		private List<(ICollector, IHost)> visibleTimeGraphs = new List<(ICollector collector, IHost host)>();
		public CollectorState LegacySummary
		{
			get => legacySummary;
			set => legacySummary = value;
		}

		public ISummary Summary
		{
			get => summary;
			set => summary = value;
		}

		public List<(ICollector collector, IHost host)> SummaryItems
		{
			get => summaryItems;
			private set => summaryItems = value;
		}

		public List<(ICollector collector, IHost host)> VisibleTimeGraphs
		{
			get => visibleTimeGraphs;
			private set => visibleTimeGraphs = value;
		}
	}
}
