/*
 * Binds one condition and a list of actions to a host, and runs them off that host's TraceHop
 * events. Start subscribes to the event source the Collector gives for the host, and Stop
 * unsubscribes from the same source; each throws if called twice in a row. Every hop sample goes
 * into the condition, and each action's StateTrigger is checked against the old and new condition
 * state. GetConfig and GetComponentConfigBundle rebuild configuration records from the live
 * objects.
 */
using Seldevel.Model;
using CoreLib;
using MetaUI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Seldevel.Alerts
{
	[MetaSettingOption(MemberInclusion.OptOut)]
	public class Alert
	{
		/// <summary>
		/// Stored by the two non-default constructors; no method of this class reads it.
		/// </summary>
		protected internal IAlertSystem alertSystem;

		private AlertCondition _alertCondition;

		/// <summary>
		/// Set in Start so that Stop detaches from the same object it attached to; null until Start
		/// runs.
		/// </summary>
		private BuilderHelper hostEvents;

		public string Name { get; set; } = string.Empty;

		public Alert()
		{
		}

		public Alert(IAlertSystem _alertSystem)
		{
			Actions = new List<AlertAction>();
			alertSystem = _alertSystem;
		}

		public Alert(IAlertSystem _alertSystem, AlertConfig alertConfig, ViewInvoker collector , ReferenceContext host, AlertCondition condition, List<AlertAction> actions)
		{
			alertSystem = _alertSystem;
			AlertID = alertConfig.ID;
			Name = alertConfig.Name;
			Collector = collector;
			Host = host;
			Condition = condition;
			condition.Alert = this;
			Actions = actions;
			foreach (var action in actions)
			{
				// Each action gets a back-reference to this alert; the parameterless constructors
				// set none.
				action.Alert = this;
			}
		}

		public int AlertID { get; set; }

		/// <summary>
		/// Assigning null clears the condition and leaves the previous condition's Alert reference
		/// as it was.
		/// </summary>
		public AlertCondition Condition
		{
			get
			{
				return _alertCondition;
			}
			set
			{
				_alertCondition = value;
				if (value != null)
				{
					value.Alert = this;
				}
			}
		}

		public List<AlertAction> Actions { get; set; }

		[MetaSettingIgnore]
		public ReferenceContext Host { get; private set; }

		[MetaSettingIgnore]
		public ViewInvoker Collector { get; private set; }

		public event AlertActionFiredHandler ClientAlertActionFired;

		public event AlertActionFiredHandler AlertActionFired;

		public event AlertLogEventActionEventHandler AlertLogEventAction;

		[MetaSettingIgnore]
		public bool Started { get; private set; }

		/// <summary>
		/// Returns null when no action has that ConfigID; with duplicate IDs the first in list
		/// order wins.
		/// </summary>
		public AlertAction GetActionByID(int actionID)
		{
			return Actions.FirstOrDefault(a => a.ConfigID == actionID);
		}

		/// <summary>
		/// Returns -1 when nothing matches; with duplicate IDs it gives the first index.
		/// </summary>
		public int GetActionIndexByID(int actionID)
		{
			for (int i = 0; i < Actions.Count; i++)
			{
				if (Actions[i].ConfigID == actionID)
					return i;
			}
			return -1;
		}

		private void HostEvents_TraceHop(ITraceEventArgs args)
		{
			// Throws InvalidCastException if the event args are not an OutlineAttribute.
			HostEvents_TraceHop((OutlineAttribute)args);
		}

		private void HostEvents_TraceHop(OutlineAttribute traceEventArgs)
		{
			try
			{
				// The state is read before the sample so that a transition can be detected by
				// comparing it with the state read after.
				var oldConditionState = Condition.CurrentConditionState;
				Condition.NewSample(traceEventArgs.Latency, traceEventArgs.TraceDate);
				var currentConditionState = Condition.CurrentConditionState;
				var hasStateChanged = currentConditionState != oldConditionState;

				// The sample that moves the condition out of NotEvaluated fires no action, not
				// even AlwaysNotifyAction. With states NotEvaluated, Failed, Passed, Failed, Start
				// actions fire only on the last sample and End actions only on the third.
				if (oldConditionState == AlertEvaluationState.NotEvaluated)
					return;

				foreach (var action in Actions)
				{
					var shouldFire = false;

					// Both EachTime triggers fire on every sample in the matching state, changed
					// or not. Start and End need a change into Failed or Passed.
					// AlwaysNotifyAction fires on every sample after the first.
					if (action.StateTrigger == ConditionStateTrigger.EachTimeAlertConditionsFail)
					{
						switch (currentConditionState)
						{
							case AlertEvaluationState.Failed:
								shouldFire = true;
								break;
							default:
								break;
						}
					}
					else if (action.StateTrigger == ConditionStateTrigger.EachTimeAlertConditionsPass)
					{
						if (currentConditionState == AlertEvaluationState.Passed)
							shouldFire = true;
					}
					else if (action.StateTrigger == ConditionStateTrigger.WhenAlertConditionsStart && hasStateChanged && currentConditionState == AlertEvaluationState.Failed)
					{
						shouldFire = true;
					}
					else if (action.StateTrigger == ConditionStateTrigger.WhenAlertConditionsEnd && hasStateChanged && currentConditionState == AlertEvaluationState.Passed)
					{
						shouldFire = true;
					}
					else if (action.StateTrigger == ConditionStateTrigger.AlwaysNotifyAction)
					{
						shouldFire = true;
					}

					if (shouldFire)
					{
						// Client-side actions only run their stub here and also raise
						// ClientAlertActionFired; server-side actions run PerformAction. Both
						// kinds then raise AlertActionFired.
						if (action.ClientSide)
						{
							action.StubPerformAction(currentConditionState, hasStateChanged, traceEventArgs);
							ClientAlertActionFired(this, action, Condition, currentConditionState, hasStateChanged, traceEventArgs);
						}
						else
							action.PerformAction(currentConditionState, hasStateChanged, traceEventArgs);

						AlertActionFired(this, action, Condition, currentConditionState, hasStateChanged, traceEventArgs);
					}
				}
			}
			catch (Exception ex)
			{
				// The exception is swallowed only when Host and Collector exist and
				// ReportException returns true; otherwise it is rethrown to the event source.
				if (Host != null && Collector != null && Collector.ReportException("Problem with alert \"" + Name + "\" for host \"" + Host.FullDisplayName + "\":\r\n\r\n" + ex.Message))
				{

				}
				else
				{
					throw;
				}
			}
		}

		public void WriteToAlertEventLog(AlertAction action, string message)
		{
			AlertLogEventAction?.Invoke(this, action, message);
		}

		public void Start()
		{
			if (Started)
				throw new Exception("Alert already started.");
			Started = true;
			// Client-side actions are never started or stopped here; they run only through the
			// stub in the hop handler.
			foreach (var action in Actions)
			{
				if (!action.ClientSide)
					action.Start();
			}
			Condition.Start();
			Collector.SetHostHasAlert(Host.HostID, true);
			hostEvents = (BuilderHelper)Collector.GetHostEvents(Host.HostID);
			hostEvents.TraceHop += HostEvents_TraceHop;
		}

		public void Stop()
		{
			if (!Started)
				throw new Exception("Alert already stopped.");
			Started = false;
			foreach (var action in Actions)
			{
				if (!action.ClientSide)
					action.Stop();
			}
			Collector.SetHostHasAlert(Host.HostID, false);
			Condition.Stop();
			hostEvents.TraceHop -= HostEvents_TraceHop;
		}

		public AlertConfig GetConfig()
		{
			var config = new AlertConfig
			{
				ID = AlertID,
				Name = Name ?? string.Empty,
				ConditionID = Condition.ConfigID
			};
			// Action IDs follow the order of the Actions list.
			config.ActionIDs.AddRange(Actions.Select(a => a.ConfigID));
			return config;
		}

		public AlertComponentConfigBundle GetComponentConfigBundle()
		{
			return new AlertComponentConfigBundle
			{
				AlertConfig = GetConfig(),
				ConditionConfig = Condition.GetConfig(),
				ActionConfigs = Actions.Select(a => a.GetConfig()).ToList()
			};
		}
	}
}
