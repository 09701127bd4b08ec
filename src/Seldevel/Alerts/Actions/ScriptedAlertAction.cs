/*
 * Runs an alert action whose behaviour is written in JavaScript and executed by a Jint engine.
 * Start, stop, alert and preview each publish the same globals (name, collector, host, alert, ping
 * server, alert system, a RenderTemplate helper and the action itself) and then invoke a script
 * function by name. Script errors during start, stop and alert go to TriggerContextException,
 * while preview lets them reach its caller.
 */
using System;
using CoreLib;
using System.Dynamic;
using Jint;
using Jint.Native;
using MetaUI;
using Seldevel.Model;
using Seldevel.Scripting;
using Seldevel.Settings;

namespace Seldevel.Alerts.Actions
{
	public class ScriptedAlertAction : AlertAction
	{
		public ScriptedAlertAction()
		{
			// There is one engine per action instance, so globals and any state the script keeps
			// persist between the start, alert, preview and stop calls.
			Engine = new DeploymentEventArgs(null, new Type[] { typeof(Seldevel.Scripting.ScriptCoreLib) }, false).JintEngine;
		}

		public override string TypeID { get { return "scriptedalertaction.seldevel.digital"; } }
		public override string TypeName { get { return "Scripted Alert Action"; } }

		[Setting]
		public ExpandoObject Settings { get; set; }

		[MetaSettingIgnore]
		public Engine Engine { get; private set; }

		public override void PerformAction(AlertEvaluationState state, bool didChange, ITraceEventArgs traceEventArgs)
		{
			try
			{
				// Globals are rebound before every call so the script sees the current values
				// rather than those from an earlier call.
				Engine.SetValue("runtimeName", Name);
				Engine.SetValue("runtime_collector", Collector);
				Engine.SetValue("runtime_host", Host);
				Engine.SetValue("runtime_alert", Alert);
				Engine.SetValue("runtime_pingserver", PingServer);
				Engine.SetValue("runtime_alertSystem", AlertSystem);
				// Scripts get a one-argument RenderTemplate; the other three parameters are fixed
				// as null, null and false.
				Engine.SetValue("RenderTemplate", new Func<string, string>(template => RenderTemplate(template, null, null, false)));
				Engine.SetValue("action", this);
				var jsTask = Engine.Invoke("OnAlert", state, didChange, traceEventArgs); // js errors raise an exception here
			}
			catch (Exception e)
			{
				TriggerContextException(e);
			}
		}

		public override string PerformTestAlert()
		{
			Engine.SetValue("runtimeName", Name);
			Engine.SetValue("runtime_collector", Collector);
			Engine.SetValue("runtime_host", Host);
			Engine.SetValue("runtime_alert", Alert);
			Engine.SetValue("runtime_pingserver", PingServer);
			Engine.SetValue("runtime_alertSystem", AlertSystem);
			Engine.SetValue("RenderTemplate", new Func<string, string>(template => RenderTemplate(template, null, null, false)));
			Engine.SetValue("action", this);
			// Errors are not caught here, so a failing preview reaches the caller; the script's
			// return value is turned into the result text.
			var jsTask = Engine.Invoke("OnPreview", Alert, Collector, Host); // js errors raise an exception here
			return jsTask.ToString();
		}

		protected override void PerformStart()
		{
			try
			{	Engine.SetValue("runtimeName", Name);
				Engine.SetValue("runtime_collector", Collector);
				Engine.SetValue("runtime_host", Host);
				Engine.SetValue("runtime_alert", Alert);
				Engine.SetValue("runtime_pingserver", PingServer);
				Engine.SetValue("runtime_alertSystem", AlertSystem);
				Engine.SetValue("RenderTemplate", new Func<string, string>(template => RenderTemplate(template, null, null, false)));
				Engine.SetValue("action", this);
				// OnAlertActionStart gets no arguments and reads its context only from the
				// globals.
				Engine.Invoke("OnAlertActionStart"); // js errors raise an exception here
			}
			catch (Exception e)
			{
				TriggerContextException(e);
			}
		}

		protected override void PerformStop()
		{
			try
			{
				Engine.SetValue("runtimeName", Name);
				Engine.SetValue("runtime_collector", Collector);
				Engine.SetValue("runtime_host", Host);
				Engine.SetValue("runtime_alert", Alert);
				Engine.SetValue("runtime_pingserver", PingServer);
				Engine.SetValue("runtime_alertSystem", AlertSystem);
				Engine.SetValue("RenderTemplate", new Func<string, string>(template => RenderTemplate(template, null, null, false)));
				Engine.SetValue("action", this);
				Engine.Invoke("OnAlertActionStop"); // js errors raise an exception here
			}
			catch (Exception e)
			{
				TriggerContextException(e);
			}
		}
	}
}
