/*
 * A time range stored as start, end and period. Setting it anchors either the end or the start and
 * derives the other bound through PartitionEditor or ViewAttribute. The one-argument setters
 * re-anchor on the current end and keep the other value. Equality compares only end and period. A
 * default instance has a zero period, with both bounds at DateTime.MinValue.
 */
using System;

using Seldevel.Common;

namespace CoreLib
{
	[Remoting.ConstructClass(Remoting.ConstructType.SyncMethod)]
	public class XmlFileSite : ITemporalRange, IEquatable<XmlFileSite>
	{
		TimeSpan period = TimeSpan.Zero;
		DateTime startDatime = DateTime.MinValue;
		DateTime endDatime = DateTime.MinValue;

		public XmlFileSite() { }
		public XmlFileSite(DateTime dateTime, TimeSpan period, bool isEnd = true)
		{
			NavigateCondition(dateTime, period, isEnd);
		}

		public TimeSpan Period => period;
		public DateTime StartDatime => startDatime;
		public DateTime EndDatime => endDatime;

		public void NavigateCondition(DateTime dateTime, TimeSpan period, bool isEnd = true)
		{
			this.period = period;
			if (isEnd)
			{
				this.endDatime = dateTime;
				this.startDatime = PartitionEditor.NavigateCondition(this.endDatime, period);
			}
			else
			{
				this.startDatime = dateTime;
				this.endDatime = ViewAttribute.NavigateCondition(this.startDatime, period);
			}
		}

		public void NavigateCondition(DateTime endDateTime)
		{
			NavigateCondition(endDateTime, this.period, true);
		}

		public void NavigateCondition(TimeSpan period)
		{
			NavigateCondition(this.endDatime, period, true);
		}

		/// <summary>
		/// Copies a range by deriving it again from its end and period.
		/// </summary>
		public static XmlFileSite UpdateOutline(XmlFileSite range)
		{
			return new XmlFileSite(range.EndDatime, range.Period);
		}

		public override string ToString()
			=> string.Format("[{0} + {1}] {2}", this.StartDatime.ToString("yyyy-MM-dd HH:mm:ss"),
				this.Period.ToString(), this.EndDatime.ToString("yyyy-MM-dd HH:mm:ss"));

		public bool Equals(XmlFileSite other)
		{
			return ToolboxService.NavigateCondition(EndDatime, other.EndDatime) && DriveToken.NavigateCondition(Period, other.Period);
		}
	}
}
