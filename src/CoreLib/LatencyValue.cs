/*
 * Represents latency readings as floats, where a few fixed negative numbers mark readings that
 * have no real value, and turns readings into display text. The markers are consecutive, from
 * -4194304 for NotMeasured up to -4194300 for Unknown, and the formatters test for them before any
 * numeric formatting.
 */
using System;
using System.Globalization;

namespace CoreLib
{
	public static class LatencyValue
	{
		/// <summary>
		/// This is the integer twin of NotMeasured. 4194304 is 2^22, well inside float's 24-bit
		/// significand, so this value and every marker below convert to float exactly and the ==
		/// tests in the Is* methods match them.
		/// </summary>
		public const int NotMeasuredRaw = -4194304;

		public static readonly float NotMeasured = -4194304f;
		public static readonly float Lost = -4194303f;
		public static readonly float Skipped = -4194302f;
		public static readonly float Pending = -4194301f;
		public static readonly float Unknown = -4194300f;

		/// <summary>
		/// Two NaNs count as close and a single NaN never does. The equality test catches equal
		/// infinities, whose difference would be NaN, before the strict tolerance comparison.
		/// </summary>
		public static bool AreClose(float first, float second, float tolerance)
		{
			if (float.IsNaN(first))
			{
				if (float.IsNaN(second))
				{
					return true;
				}
			}
			if (float.IsNaN(first) || float.IsNaN(second))
			{
				return false;
			}

			if (first == second)
			{
				return true;
			}

			return Math.Abs(first - second) < tolerance;
		}

		public static bool IsNotMeasured(float value)
		{
			return value == NotMeasured;
		}

		public static bool IsNotMeasuredOrLost(float value)
		{
			return IsNotMeasured(value) || IsLost(value);
		}

		public static bool IsUnknown(float value)
		{
			return value == Unknown;
		}

		public static bool IsNegative(float value)
		{
			return value < 0;
		}

		public static bool IsSkipped(float value)
		{
			return value == Skipped;
		}

		public static bool IsLost(float value)
		{
			return value == Lost;
		}

		public static string Format(float value, int decimals = 2, string unit = " ms", IFormatProvider provider = null)
		{
			if (provider == null)
				provider = CultureInfo.CurrentUICulture;
			// NotMeasured must be tested first because it is itself negative and would otherwise
			// take the next branch.
			if (LatencyValue.IsNotMeasured(value))
			{
				return StubToken.NavigateCondition(5448);
			}
			if (LatencyValue.IsNegative(value))
			{
				return StubToken.NavigateCondition(76750);
			}
			if (LatencyValue.IsLost(value) || float.IsNaN(value) || (value < 0))
			{
				return StubToken.NavigateCondition(76757);
			}
			var format = AspectCollection.NavigateCondition(StubToken.NavigateCondition(76760), decimals, StubToken.NavigateCondition(3742));
			var args = DeviceLayout.NavigateCondition(1);
			args[0] = value;
			return VectorContext.NavigateCondition(string.Format(provider, format, args), unit);
		}

		public static string FormatRounded(float value)
		{
			if (LatencyValue.IsNotMeasured(value))
			{
				return string.Empty;
			}
			if (LatencyValue.IsNegative(value))
			{
				return StubToken.NavigateCondition(76750);
			}
			if (LatencyValue.IsLost(value) || float.IsNaN(value) || (value < 0))
			{
				return StubToken.NavigateCondition(76757);
			}
			// Math.Round on the value widened to double rounds halves to even, so 2.5 gives 2 and
			// 3.5 gives 4.
			return string.Format(StubToken.NavigateCondition(76769), Math.Round(value));
		}

		public static string Format(TimeSpan value)
		{
			// Integer tick division truncates to whole milliseconds before the float cast: 15,000
			// ticks (1.5 ms) becomes 1.
			return LatencyValue.Format((float)(value.Ticks / TimeSpan.TicksPerMillisecond), 2, StubToken.NavigateCondition(1919), CommandInfo.captionInstance);
		}
	}
}
