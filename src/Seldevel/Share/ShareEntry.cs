/*
 * Records one share as a target, a time and a URL. Equality and hashing cover all three fields,
 * and the entry has two display forms: the target with the time elapsed since sharing, and a short
 * local date and time.
 */
using System;
using Seldevel.Utils;

namespace Seldevel.Share
{
	public class ShareEntry
	{
		public ShareEntry()
		{
		}

		public String Target { get; set; }
		public DateTime ShareTime { get; set; }
		public String URL { get; set; }

		public override String ToString()
		{
			return Target + " [" + TimeSpanParser.TimeSpanToDisplay((DateTime.Now - ShareTime), true) + "]";
		}

		/// <summary>
		/// Equal only when Target, ShareTime and URL all match, and any non-ShareEntry is unequal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj as ShareEntry == null || obj == null) {
				return false;
			}

			ShareEntry target = obj as ShareEntry;

			if (target.Target == Target) {
				if (target.ShareTime == ShareTime) {
					return target.URL == URL;
				}
			}

			return false;
		}

		public override int GetHashCode()
		{
			// The hash is built from the same three fields as Equals, so equal entries hash alike.
			return String.Format("{0}{1}{2}", Target, ShareTime, URL).GetHashCode();
		}

		public String DisplayDate {
			get {
				var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
				DateTime t = ShareTime.ToLocalTime();

				return t.ToString(culture.DateTimeFormat.ShortDatePattern) + " " + t.ToString(culture.DateTimeFormat.ShortTimePattern);
			}
		}
	}
}
