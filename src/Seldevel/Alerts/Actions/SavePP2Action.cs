using MetaUI;
using CoreLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Threading.Tasks;
using Utils;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.Actions
{
	/// <summary>
	/// Alert action that writes the last SecondsToSave seconds of a ViewInvoker collector's
	/// data to a file under PP2Path, fetched through the ping server.
	/// </summary>
	public class SavePP2Action : AlertAction
	{
		public SavePP2Action()
		{
		}

		public override string TypeID { get { return "savepp2action.seldevel.digital"; } }
		public override string TypeName { get { return "Save PP2"; } }

		/// <summary>
		/// Trace numbers this action started itself; only their completion events cause a save.
		/// Guarded by locking the list.
		/// </summary>
		List<Int64> _triggeredSampleSets = new List<long>();

		[Setting]
		public string PP2Path
		{
			get;
			set;
		}

		[Setting("{{Host.PreferredName}}")]
		public string DefaultPP2FileName
		{
			get;
			set;
		}
		
		[Setting(300)]
		public double SecondsToSave
		{
			get;
			set;
		}

		/// <summary>
		/// Only ViewInvoker collectors raise trace-complete events; other collectors get no
		/// subscription.
		/// </summary>
		protected override void PerformStart()
		{
			ViewInvoker collector = Collector as ViewInvoker;
			if (collector != null)
			{
				collector.TraceCompleteEvent += HardCollector_TraceCompleteEvent;
			}
		}

		/// <summary>
		/// Must mirror PerformStart, or the collector keeps a reference to this action and keeps
		/// calling it after stop.
		/// </summary>
		protected override void PerformStop()
		{
			ViewInvoker hardCollector = Collector as ViewInvoker;
			if (hardCollector != null)
			{
				hardCollector.TraceCompleteEvent -= HardCollector_TraceCompleteEvent;
			}
		}

		/// <summary>
		/// Requires Collector to be a ViewInvoker, since its Host is dereferenced. Creates
		/// the target directory as a side effect.
		/// </summary>
		string GetTemplatedFilePath(AlertTemplateDataSource dataSource)
		{
			ViewInvoker hardCollector = Collector as ViewInvoker;
			
			var host = hardCollector.GetTargetHost();
			String name = "ScreenShot";
			string hostName = hardCollector.Host.PreferredName;
			string separator = "_";
			string timestampFormat = "yyy-MM-dd_HH.mm.ss";
			string rawfileName, path;

			// With host "ap1" this gives "ScreenShotap1_" followed by the timestamp; host and
			// timestamp have no separator between them.
			rawfileName = name + hostName + separator + DateTime.Now.ToString(timestampFormat);
			path = Path.Combine(PP2Path, rawfileName);

			var filePath = PathSanitizer.Sanitize(RenderTemplateFilePath(path, dataSource), "", true);
			Directory.CreateDirectory(Path.GetDirectoryName(filePath));
			return filePath;
		}

		public override string PerformTestAlert()
		{
			var msg = new JObject();

			if (Collector as ViewInvoker == null)
				throw new Exception("No collector configured.");
			var dataSource = CreateDefaultTemplateDataSource();
			
			var path = GetTemplatedFilePath(dataSource);

			msg["dest"] = PP2Path;
			try
			{
				Task.Run(() => createAndWriteToFile(path)).GetAwaiter().GetResult();
			}
			catch (Exception e)
			{
				msg["fileSaveError"] = e.Message;
			}

			return msg.ToString();
		}

		public override void PerformAction(AlertEvaluationState state, bool didChange, ITraceEventArgs traceEventArgs)
		{
			// A completed trace is saved at once; an unfinished one is remembered and saved when
			// its completion event arrives.
			if (traceEventArgs.TraceComplete)
			{
				//hard collector has finished the trace for us
				SavePP2Entry(traceEventArgs);
			} else
			{
				//keep track of which sample set we triggered, so we can ignore our own completion events.
				lock (_triggeredSampleSets)
				{
					// Removing before adding keeps each trace number in the list at most once,
					// even when the same trace fires twice.
					var i = _triggeredSampleSets.Remove(traceEventArgs.TraceNumber);
					_triggeredSampleSets.Add(traceEventArgs.TraceNumber);
				}
			}

			LastPerformResultDescription = $"saved to {GetTemplatedFilePath(CreateDefaultTemplateDataSource())}";
		}

		void HardCollector_TraceCompleteEvent(ITraceEventArgs traceEventArgs)
		{
			lock (_triggeredSampleSets)
			{
				// Remove both checks and consumes the entry, so a trace triggers at most one save.
				var wasTriggered = _triggeredSampleSets.Remove(traceEventArgs.TraceNumber);
				if (!wasTriggered)
					return; //self or external hardware driven collection completed
			}

			SavePP2Entry(traceEventArgs);
		} 

		/// <summary>
		/// Async void: an exception rethrown here cannot be caught by the caller.
		/// </summary>
		async void SavePP2Entry(ITraceEventArgs traceEventArgs)
		{
			try
			{
				var dataSource = CreateDefaultTemplateDataSource();
				var path = GetTemplatedFilePath(dataSource);
				await createAndWriteToFile(path);
			}
			catch (Exception e)
			{
				throw new Exception(e.Message, e);
			}
		}

		private async Task createAndWriteToFile(string path)
		{
			// With no ping server nothing is fetched and no file is created.
			var pingServer = this.PingServer;
			if (pingServer != null)
			{
				using (var stream = File.Create(path))
				{
					var end = Collector.GetDataTemporals().End;
					var start = Collector.GetDataTemporals().Start;
					// Window is clamped to the data actually held: with 120 s held and
					// SecondsToSave 300, it starts at the data start instead of 300 s back.
					var startTime = (start > end.AddSeconds(-SecondsToSave)) ? start : end.AddSeconds(-SecondsToSave);
					var pp2Data = await pingServer.SavePP2(Collector.CollectorID, startTime, end, 10000, this.LicenseService.GetCurrent());
					stream.Write(pp2Data, 0, pp2Data.Length);

					stream.Flush();
				}
			}
		}

	}

}
