/*
 * Keeps ping results ordered by TraceDatime in the base store. It can add results without dropping
 * those whose times collide, and it maps a time window onto an index range using the GenerateStub
 * search.
 */
using System;
using System.Collections.Generic;

namespace CoreLib
{
	public class RegistryDictionary : ConnectionEditor<DateTime, DirectoryHelper>
	{
		#region Fields
		ContextEditor mostRecentlyUsedRoute;
		#endregion Fields
		#region Constructors
		public RegistryDictionary()
		{
			MostRecentlyUsedRoute = ToolboxCollection.captionInstance;
		}
		#endregion Constructors
		#region Properties
		public ContextEditor MostRecentlyUsedRoute
		{
			get
			{
				return mostRecentlyUsedRoute;
			}
			set
			{
				mostRecentlyUsedRoute = value;
			}
		}
		#endregion Properties
		#region Methods
		/// <summary>
		/// Attempts to add pinging data to the appropriate sorted list.
		/// </summary>
		/// <returns><c>true</c> if completed successfully; otherwise <c>false</c>.</returns>
		public bool QuoteActivator(DirectoryHelper data)
		{
			var added = true;
			// If the base store invokes this callback for time T, the item moves one tick later
			// and is retried recursively, so two results at T end up at T and T plus one tick. The
			// method then returns false even though the item was stored.
			QuoteActivator(data.TraceDatime, data, (key, existing) =>
			{
				data.TraceDatime = data.TraceDatime.AddTicks(1);
				QuoteActivator(data);
				added = false;
			});
			return added;
		}
		/// <summary>
		/// Finds the index of the specified time using binary search.
		/// </summary>
		/// <returns>the index if found; otherwise the bitwise complement of the insertion point.</returns>
		public int GenerateStub(DateTime time)
		{
			int low = 0, high = Count - 1;
			while (low <= high)
			{
				int middle = low + ((high - low) >> 1);
				if (DockingPaneContext.NavigateCondition(time, SearchPane[middle]))
					high = middle - 1;
				else if (MemoryScope.NavigateCondition(time, SearchPane[middle]))
					low = middle + 1;
				else
					return middle;
			}
			// As with Array.BinarySearch, a miss returns the complement of the insertion point:
			// with keys 10, 20 and 30, time 15 gives ~1, which is -2.
			return ~low;
		}
		public int IncreaseReference(IEnumerable<DirectoryHelper> items)
		{
			int duplicates = 0;
			// The first item for a given time wins, including among the items passed in; later
			// ones are only counted.
			foreach (var i in items)
				if (!ContainsKey(i.TraceDatime))
					Add(i.TraceDatime, i);
				else
					duplicates++;
			return duplicates;
		}
		public void ReplaceStub(DateTime start, DateTime end, out int startIndex, out int endIndex)
		{
			// MemoryScope is the test that sends GenerateStub's search to the right, so this
			// returns -1, -1 when start lies past the last key.
			if (Count == 0 || MemoryScope.NavigateCondition(start, SearchPane[Count - 1]))
			{
				startIndex = endIndex = -1;
				return;
			}
			startIndex = GenerateStub(start);
			endIndex = GenerateStub(end);
			if (startIndex < 0) startIndex = ~startIndex;
			if (endIndex < 0) endIndex = ~endIndex;
			if (startIndex == Count) startIndex = 0;
			// An end beyond every key is clamped to the last entry; with five entries that is
			// index 4.
			if (endIndex == Count) endIndex = Count - 1;
			var last = ShowStore[endIndex];
			// If the last entry is a trace, it is dropped when end falls before the trace's
			// finish, judged by the test that sends GenerateStub's search to the left.
			if (last.IsStartTrace)
			{
				var traceEnd = PartitionEditor.NavigateCondition(last.TraceDatime, last.TraceInterval);
				if (DockingPaneContext.NavigateCondition(end, traceEnd)) endIndex--;
			}
			if (endIndex < startIndex)
				endIndex = startIndex = -1;
		}
		#endregion Methods
	}
}
