/*
 * Declares plain data-transfer classes for collector and session messages. Each is marked
 * ConstructClass(DataTransferObject), implements its matching interface and holds only a
 * parameterless constructor and auto-properties.
 */
using System;
using MagHubShared.Data_Transfer_Objects;
using Remoting;

namespace Seldevel.Controller
{
	[ConstructClass(ConstructType.DataTransferObject)]
	public class OpenSquadResult : IOpenSquadResult
	{
		public OpenSquadResult()
		{
		}

		/// <summary>
		/// Status holds the enum's zero value until it is set.
		/// </summary>
		public OpenSquadResultStatus Status { get; set; }
	}

	[ConstructClass(ConstructType.DataTransferObject)]
	public class CollectorSessionData : ICollectorSessionData
	{
		public CollectorSessionData()
		{
		}

		public string CollectorID { get; set; }
		public string SessionID { get; set; }
	}

	[ConstructClass(ConstructType.DataTransferObject)]
	public class TraceIntervalChangedArgs : ITraceIntervalChangedArgs
	{
		public TraceIntervalChangedArgs()
		{
		}

		public string CollectorID { get; set; }
		/// <summary>
		/// Interval is TimeSpan.Zero on a new instance until assigned.
		/// </summary>
		public TimeSpan Interval { get; set; }
	}

	[ConstructClass(ConstructType.DataTransferObject)]
	public class FinalHopOnlyChangedArgs : IFinalHopOnlyChangedArgs
	{
		public FinalHopOnlyChangedArgs()
		{
		}

		public string CollectorID { get; set; }
		public bool FinalHopOnly { get; set; }
	}

	[ConstructClass(ConstructType.DataTransferObject)]
	public class ConfigurationChangedArgs : IConfigurationChangedArgs
	{
		public ConfigurationChangedArgs()
		{
		}

		/// <summary>
		/// The configuration is given by both ID and Name; either stays null when the sender leaves
		/// it unset.
		/// </summary>
		public string CollectorID { get; set; }
		public string ConfigurationID { get; set; }
		public string ConfigurationName { get; set; }
	}

	[ConstructClass(ConstructType.DataTransferObject)]
	public class AggregationProcessState : IAggregationProcessState
	{
		public AggregationProcessState()
		{
		}

		public bool Started { get; set; }
	}
}
