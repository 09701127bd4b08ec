/*
 * Plain layout data for trace and summary windows. WindowDetails holds the shared position,
 * splitter, column states and time ranges, and the two subclasses add the session or summary they
 * show. SummaryHostDetails describes one host entry in a summary window.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Seldevel.Model;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.ViewModel;

namespace Seldevel.ViewModel
{
	public class TraceWindowDetails : WindowDetails
	{
		public string SessionID
		{
			get;
			set;
		}

		/// <summary>
		/// Initialized empty, so callers can add host IDs without a null check.
		/// </summary>
		public List<int> TimeGraphHostIDs
		{
			get;
			set;
		} = new List<int>();
	}

	public class SummaryWindowDetails : WindowDetails
	{
		public List<SummaryHostDetails> Items
		{
			get;
			set;
		} = new List<SummaryHostDetails>();

		public bool IsAllTargets
		{
			get;
			set;
		}

		public string SummaryUniqueID
		{
			get;
			set;
		}

		public double TraceInterval
		{
			get;
			set;
		}
	}

	public class SummaryHostDetails
	{
		public string SessionID
		{
			get;
			set;
		}

		public int HostID
		{
			get;
			set;
		}

		public bool ShowTimeGraph
		{
			get;
			set;
		}
	}

	public class WindowDetails
	{
		public SeldevelRect WindowPosition
		{
			get;
			set;
		}

		public float SplitterBarLocation
		{
			get;
			set;
		}

		public CoreLib.DeploymentSerializer ColumnDisplayStates
		{
			get;
			set;
		}

		public TimeSpan TimeGraphViewPeriod
		{
			get;
			set;
		}

		public double FocusPeriod
		{
			get;
			set;
		}
	}
}
