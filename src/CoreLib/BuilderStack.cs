using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.Controller;
using Seldevel.Model;

namespace CoreLib
{
	public class BuilderStack : Domain
	{
		/// <summary>
		/// The targets.
		/// </summary>
		private readonly IEnumerable<string>
			targets;

		/// <summary>
		/// The edt data.
		/// </summary>
		private readonly AssistantStack
			edtData;

		/// <summary>
		/// The timeout.
		/// </summary>
		private readonly TimeSpan timeout;

		/// <summary>
		/// The sync object.
		/// </summary>
		private readonly string syncObject;

		/// <summary>
		/// The sync object list.
		/// </summary>
		private readonly long syncObjectList;
		
		/// <summary>
		/// The last status message.
		/// </summary>
		private string
			lastStatusMessage;

		/// <summary>
		/// The batch task.
		/// </summary>
		private Task batchTask;
		
		/// <summary>
		/// The cancel token.
		/// </summary>
		private CancellationTokenSource
			cancelToken = new CancellationTokenSource();

		/// <summary>
		/// The batch task completion source.
		/// </summary>
		private TaskCompletionSource<object>
			batchCompletion = new TaskCompletionSource<object>();

		/// <summary>
		/// The resolver.
		/// </summary>
		private ResourceFactory
			resolver;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:CoreLib.BuilderStack"/> class.
		/// </summary>
		public BuilderStack(ResourceFactory resolver, IEnumerable<string> targets, AssistantStack edtdata,
			TimeSpan timeout, string syncObject, long syncObjectList = 0)
		{
			this.resolver = resolver;
			this.targets = targets;
			this.edtData = edtdata;
			this.timeout = timeout;
			this.syncObject = syncObject;
			this.syncObjectList = syncObjectList;
			this.BatchTask = this.batchCompletion.Task;
		}

		/// <summary>
		/// Gets the number of targets.
		/// </summary>
		public int Count
		{
			get { return this.targets.Count(); }
		}

		/// <summary>
		/// Gets the last status message.
		/// </summary>
		public string LastStatusMessage
		{
			get { return lastStatusMessage; }
			private set { lastStatusMessage = value; }
		}

		/// <summary>
		/// Gets the batch task.
		/// </summary>
		public Task BatchTask
		{
			get { return batchTask; }
			private set { batchTask = value; }
		}

		/// <summary>
		/// Gets the cancel token.
		/// </summary>
		public CancellationTokenSource CancelToken
		{
			get { return cancelToken; }
			private set { cancelToken = value; }
		}

		/// <summary>
		/// Occurs when the progress changes.
		/// </summary>
		public event ClientToken NavigateCondition;

		/// <summary>
		/// Sets the status message and notifies the listeners.
		/// </summary>
		private void SetStatusMessage(string message)
		{
			this.LastStatusMessage = message;
			var o = this.UpdateOutline;
			if (o == null)
			{
				return;
			}
			else
			{
				o(message);
			}

		}


		/// <summary>
		/// Occurs when the status message changes.
		/// </summary>
		public event MessageHandler UpdateOutline;

		/// <summary>
		/// Occurs when an error happens.
		/// </summary>
		public event ErrorHandler AllocateSolution;

		/// <summary>
		/// Occurs when a message is posted.
		/// </summary>
		public event ClientEventArgs RegisterPackage;

		/// <summary>
		/// Registers the text file.
		/// </summary>
		/// <returns></returns>
		public Task RegisterTextFile()
		{
			return this.RegisterTextFile(this.targets);
		}

		/// <summary>
		/// Registers the text file.
		/// </summary>
		/// <param name="targets">The targets.</param>
		/// <returns></returns>
		private async Task RegisterTextFile(IEnumerable<string> targets)
		{
			var ret = new List<ICollector>();

			// The scope is disposed only after every resolve task has been drained or the loop has
			// stopped on cancellation, so resolves still running at that point see it torn down.
			using (var scope = new Utils.ClientBitmapScope(StubToken.NavigateCondition(98803), 40, new TimeSpan()))
			{
				var tasks = targets.Select(c =>
				{
					var target = ConfigProvider.PrintAddin(c, true);
					// Targets for which this check is false skip resolution and go straight to
					// collector creation with the address they were parsed with.
					if (!Utils.ComponentFactoryBitmapScope.NavigateCondition(target.IPAddress))
					{
						return Task.FromResult(target);
					}
					return scope.RegisterPackage<ConfigProvider>(() =>
					{
						this.SetStatusMessage(ProjectResolver.NavigateCondition(StubToken.NavigateCondition(98738), target.Hostname, StubToken.NavigateCondition(98759)));
						// When syncObjectList is positive the target is passed on unresolved, and
						// the collector is later built through UncheckDialog instead of
						// ClearTreeNode.
						if (this.syncObjectList > 0)
						{
							return target;
						}
						try
						{
							var address = TreeNodeInvoker.AllocateSolution(this.resolver, target);
							target.IPAddress = address;
							return target;
						}
						catch (Exception ex)
						{
							// The hostname and original message are folded into the wrapper, so
							// listeners of AllocateSolution see which target failed.
							throw new ResolveException(DockingPaneList.NavigateCondition(StubToken.NavigateCondition(98766), target.Hostname, StubToken.NavigateCondition(217), ex.Message), ex);
						}
					});
				}).ToList();

				int idx = 0;
				while (tasks.Count > 0)
				{
					// Cancellation is checked once per finished target, so the targets still
					// pending are left unprocessed and their collectors are never created or
					// started.
					if (this.CancelToken.IsCancellationRequested)
					{
						var s = this.RegisterPackage;
						s?.Invoke(StubToken.NavigateCondition(98862));
						break;
					}
					// WaitAny returns an index into the array snapshot, which matches tasks
					// because the list is only changed after the wait.
					var array = tasks.ToArray();
					// This blocks the calling thread until one resolve finishes; the following
					// await then returns at once with its result or exception.
					var finished = Task.WaitAny(array);
					var task = tasks[finished];
					tasks.RemoveAt(finished);
					try
					{
						var p = await task;

						ICollector collector = ProcessSet.captionInstance;
						if (this.syncObjectList > 0)
							collector = await this.edtData.UncheckDialog(p.Unparsed, this.syncObject, this.timeout, this.syncObjectList);
						else
							collector = await this.edtData.ClearTreeNode(p.Unparsed, p.Hostname, p.IPAddress, this.syncObject, this.timeout, true);
						ret.Add(collector);

						if (!string.IsNullOrEmpty(p.Hostname))
							this.SetStatusMessage(string.Format(StubToken.NavigateCondition(98893), p.Hostname, collector.TargetHost.IPAddress));
						else
							this.SetStatusMessage(string.Format(StubToken.NavigateCondition(98936), collector.TargetHost.IPAddress));
					}
					catch (Exception ex)
					{
						var f = this.AllocateSolution;
						f?.Invoke(VectorContext.NavigateCondition(StubToken.NavigateCondition(98979), ex.Message), ex);
					}

					idx += 1;
					// Progress counts failed targets too. With Count = 4, the third finished
					// target reports 3 / 4 * 100 = 75.
					var percent = idx / (float)this.Count * 100;
					var z = this.NavigateCondition;
					z?.Invoke(new ProgressChangedEventArgs() {ProgressPercent = percent});
				}

				// BatchTask completes once resolution ends, before any collector is started, so
				// awaiting it does not mean collection is running.
				this.batchCompletion.SetResult(null);
			}

			this.RegisterPackage?.Invoke(StubToken.NavigateCondition(4656));

			// Collectors are started only after all of them are created; one failing to start is
			// reported and does not stop the rest.
			foreach (var collector in ret)
			{
				try
				{
					var status = collector.Start();
				}
				catch (Exception ex)
				{
					this.AllocateSolution?.Invoke(VectorContext.NavigateCondition(StubToken.NavigateCondition(99014), ex.Message), ex);
				}
			}
		}

		/// <summary>
		/// Raised when a target host cannot be resolved.
		/// </summary>
		private class ResolveException : Exception
		{
			public ResolveException(string message, Exception innerException) : base(message, innerException) { }
		}
	}
}
