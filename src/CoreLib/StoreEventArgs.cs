using System;
using System.Globalization;

namespace CoreLib
{
    public class StoreEventArgs
    {
        // Nested Types

        public class ResourceScope
        {
            // Public Properties

            public string First { get; set; }

            public string Last { get; set; }

            public string Separator { get; set; }

            // Public Methods

            public override string ToString()
            {
                return First + Separator + Last;
            }

            public static implicit operator string(ResourceScope scope)
            {
                return scope.ToString();
            }
        }

        #region Non-Public Fields

        private ToolboxSet _toolboxSet;
        private DatabaseSet _viewSet;
        private static string timeSperator;
        private const float buttonWidth = 8f;

        #endregion

        #region Public Constructor(s)

        public StoreEventArgs(DatabaseSet viewSet, ToolboxSet toolboxSet)
        {
            _viewSet = viewSet;
            _toolboxSet = toolboxSet;
        }

        #endregion

        #region Non-Public Properties

        /// <summary>
        /// Get the time diferance between hour and minute. E.g: 12:45, returns ":", where 12.45, returns "."
        /// </summary>
        private static string TimeSeperator
        {
            get
            {
                // Computed once and cached for the process, so a later culture change is not
                // picked up.
                if (timeSperator == null)
                {
                    var m = DateTime.Now;
                    string test = m.ToString("HH", CultureInfo.CurrentUICulture);
                    timeSperator = test.Contains(":") ? ":" : ".";
                }

                return timeSperator;
            }
        }

        #endregion

        #region Non-Public Methods

        /// <summary>
        /// Get the next period in minutes
        /// </summary>
        private TimeSpan NextBuffer(double pixelsPerTick)
        {
            // Estimated time covered by the label text: pixelsPerTick is really ticks per pixel,
            // so 4 * 10000000 / 100000 is ticks for 400 pixels, e.g. 25000 ticks per pixel gives 1
            // second.
            var textSize = TimeSpan.FromTicks((long)(pixelsPerTick * 4 * 10000000 / 100000));

            // Rounds the estimate up to the next readable step; the order matters because the
            // first step that fits wins.
            if (textSize.TotalSeconds <= 5)
                return TimeSpan.FromSeconds(5);
            if (textSize.TotalSeconds <= 10)
                return TimeSpan.FromSeconds(10);
            if (textSize.TotalSeconds <= 15)
                return TimeSpan.FromSeconds(15);
            if (textSize.TotalMinutes <= 1)
                return TimeSpan.FromMinutes(1);
            if (textSize.TotalMinutes <= 2)
                return TimeSpan.FromMinutes(2);
            if (textSize.TotalMinutes <= 5)
                return TimeSpan.FromMinutes(5);
            if (textSize.TotalMinutes <= 10)
                return TimeSpan.FromMinutes(10);
            if (textSize.TotalMinutes <= 15)
                return TimeSpan.FromMinutes(15);
            if (textSize.TotalMinutes <= 30)
                return TimeSpan.FromMinutes(30);
            if (textSize.TotalMinutes <= 60)
                return TimeSpan.FromMinutes(60);
            if (textSize.TotalHours <= 2)
                return TimeSpan.FromHours(2);
            if (textSize.TotalHours <= 3)
                return TimeSpan.FromHours(3);
            if (textSize.TotalHours <= 4)
                return TimeSpan.FromHours(4);
            if (textSize.TotalHours <= 6)
                return TimeSpan.FromHours(6);
            if (textSize.TotalHours <= 12)
                return TimeSpan.FromHours(12);
            if (textSize.TotalHours <= 24)
                return TimeSpan.FromHours(24);
            if (textSize.TotalHours <= 36)
                return TimeSpan.FromHours(36);

            // Beyond 36 hours the spacing is the estimate rounded up to whole hours, e.g. 50.2
            // hours gives 51.
            return TimeSpan.FromHours(Math.Ceiling(textSize.TotalHours));
        }

        /// <summary>
        /// Get the hour and minute. Does not get the date.
        /// </summary>
        /// <param name="date">The <see cref="DateTime"/> object to get the hour and minute from.</param>
        /// <param name="showSeconds">If to display only the seconds, only the hour + minute, or hour + minute + seconds.</param>
        public static ResourceScope UpdateOutline(DateTime date, bool showSeconds)
        {
            const string hourMinSecondPattern = "HH:mm:ss";
            const string hourMinPattern1 = "H:mm";
            const string hourMinPattern2 = "HH:mm";
            const string hourPattern = "HH";

            string format;
            CultureInfo culture = CultureInfo.CurrentCulture;

            if (showSeconds)
                format = culture.DateTimeFormat.LongTimePattern;
            else
                format = culture.DateTimeFormat.ShortTimePattern;
            // Time patterns are reduced to hours only, so the minutes part still left after
            // splitting comes from any remaining pattern parts.
            format = format.Replace(hourMinSecondPattern, hourPattern)
                .Replace(hourMinPattern1, hourPattern)
                .Replace(hourMinPattern2, hourPattern)
                .Replace(" g", "");

            // Lower-cased so AM/PM designators match the rest of the label text.
            var value = date.ToString(format, culture).ToLowerInvariant();

            // At most two parts, so only the first separator splits; with no separator the whole
            // text goes in First and Last and Separator are empty.
            var datas = value.Split(new[] { TimeSeperator }, 2, StringSplitOptions.None);
            if (datas.Length == 1)
                return new ResourceScope { First = value, Last = string.Empty, Separator = string.Empty };

            return new ResourceScope { First = datas[0], Last = datas[1], Separator = TimeSeperator };
        }

        /// <summary>
        /// Get the date and month as a string
        /// </summary>
        /// <param name="date">The <see cref="DateTime"/> object to get the date and month from.</param>
        public static string AllocateSolution(DateTime date)
        {
            CultureInfo culture = CultureInfo.CurrentCulture;

            return date.ToString(culture.DateTimeFormat.ShortDatePattern, culture);
        }

        /// <summary>
        /// With isAlignedLeft the date comes first and the time is rejoined with ":"; otherwise
        /// only the hour and the rest are split around ":".
        /// </summary>
        public static ResourceScope RegisterPackage(DateTime date, bool isAlignedLeft, bool extractDateAndMonth)
        {
            ResourceScope times = UpdateOutline(date, extractDateAndMonth);

            ResourceScope dateText = new ResourceScope();

            if (isAlignedLeft)
            {
                dateText.First = AllocateSolution(date);
                dateText.Separator = " g";

                dateText.Last = times.First + ":" + times.Last;
            }
            else
            {
                dateText.First = times.First;
                dateText.Separator = ":";
                dateText.Last = times.Last;
            }

            return dateText;
        }

        /// <summary>
        /// Extract a template from the specified date.
        /// </summary>
        private ToolbarInfo ExtractTemplate(DateTime date, bool isAlignedLeft, bool extractDateAndMonth, Func<string, double> getTextSize)
        {
            var buffer = new ToolbarInfo
            {
                HasDate = extractDateAndMonth
            };

            // The two flags are passed swapped relative to the parameter names:
            // extractDateAndMonth goes into isAlignedLeft and isAlignedLeft into
            // extractDateAndMonth.
            ResourceScope dateText = RegisterPackage(date, extractDateAndMonth, isAlignedLeft);

            double dateTextWidth = getTextSize(dateText.First);
            double allTextWidth = getTextSize(dateText.Last);
            double separatorWidth = getTextSize(dateText.Separator);

            buffer.Label = dateText.ToString();
            // The tick sits in the middle of the separator, e.g. First 20 px and Separator 4 px
            // give an offset of 22.
            buffer.MarkOffset = dateTextWidth + (separatorWidth / 2);
            // buttonWidth adds a fixed 8 px gap so neighbouring labels do not touch.
            buffer.Width = dateTextWidth + separatorWidth + allTextWidth + buttonWidth;

            return buffer;
        }

        /// <summary>
        /// Create the list of visible markers for the current view.
        /// </summary>
        /// <param name="getTextSize">The method is used to know the width of the text marker. Get passed a string, and is to return the width in pixels for that string</param>
        /// <param name="bufferSize">The width of the view in pixels.</param>
        /// <returns>The markers that are to be shown.</returns>
        public ToolbarInfo[] CloneFile(Func<string, double> getTextSize, int bufferSize)
        {
            // Nothing can be laid out without a period, a real right edge or a view width; also
            // keeps the division below from dividing by zero.
            if (_viewSet.ViewPeriod == TimeSpan.Zero || _viewSet.ViewRightTime == DateTime.MaxValue
                || _viewSet.ViewRightTime == DateTime.MinValue || bufferSize == 0)
                return new ToolbarInfo[0];

            // Integer division, so the ticks per pixel are truncated before becoming a double.
            double pixelsPerTick = _viewSet.ViewPeriod.Ticks / bufferSize;

            TimeSpan markerTimeSpan = NextBuffer(pixelsPerTick);
            // Pixel gap between ticks; 0 when a step is narrower than one pixel, which hides every
            // label that has any width.
            int markerPixelWidth = (int)(markerTimeSpan.Ticks / pixelsPerTick);

            // Ticks that fit in the view plus margin on both sides, because the loop starts two
            // steps before markTime.
            long maxVisibleBuffer = _viewSet.ViewPeriod.Ticks / markerTimeSpan.Ticks + 3;

            // Add some extra markers to the outside of the view, so we are sure they are 100% drawn
            maxVisibleBuffer += 3;

            ToolbarInfo[] list = new ToolbarInfo[maxVisibleBuffer];

            DateTime rightTime = _viewSet.ViewRightTime.ToLocalTime();
            // Rounds the view's left edge down to a multiple of the step and moves one step on, so
            // ticks fall on whole steps such as :00 or :15.
            DateTime markTime = new DateTime(((rightTime.Ticks - _viewSet.ViewPeriod.Ticks) / markerTimeSpan.Ticks) * markerTimeSpan.Ticks + markerTimeSpan.Ticks);

            // Return empty list if markTime.Ticks is 0. Otherwise 'i' in next loop will be DateTime.MaxValue, and DateTime.Add(long) will throw
            if (markTime == DateTime.MinValue || markTime == DateTime.MaxValue)
                return new ToolbarInfo[0];

            // Sub-minute steps switch the labels into the mode that shows seconds.
            bool extractDateAndMonth = markerTimeSpan.TotalMinutes < 1;

            double lastRight = double.MinValue;
            int markerIndex = 0;
            for (int i = -2; i < maxVisibleBuffer - 2; i++)
            {
                // Starts two steps left of markTime so labels partly off the left edge are still
                // drawn.
                DateTime date = markTime.AddTicks(i * markerTimeSpan.Ticks);

                if (date == DateTime.MaxValue || date == DateTime.MinValue)
                    return new ToolbarInfo[0];

                // Pixels from the right edge backward, so the right edge of the view maps to
                // bufferSize.
                float position = (float)(date.Subtract(rightTime).Ticks / pixelsPerTick) + bufferSize;

                // Labels for times more than a day before now get a date.
                bool showDate = date.AddDays(1) < DateTime.Now;
                // The factory only runs when the set has no entry for this date and flag, so a
                // cached label can be reused across redraws.
                ToolbarInfo marker = _toolboxSet.NavigateCondition(date, showDate,
                    () => ExtractTemplate(date, extractDateAndMonth, showDate, getTextSize));

                marker.IsShowing = true;
                marker.X = position - marker.MarkOffset;

                if (marker.Width > markerPixelWidth)
                {
                    if (markerPixelWidth == 0)
                    {
                        marker.IsShowing = false;
                    }
                    //Calculate at what x-position the markers should be
                    // When calculating if the date of the current marker is the correct one, 
                    // we need the number of ticks that a marker is exclusive for (eg 10000 in 00:00:01).
                    //  That is the ticks property of a marker.
                    else if ((long)Math.Round((double)(date.Ticks / markerTimeSpan.Ticks)) %
                        (int)(marker.Width / markerPixelWidth + 1) != 0)
                    {
                        marker.IsShowing = false;
                    }
                }

                // Any label starting at or before the right end of the last shown one is dropped,
                // so shown labels never overlap.
                if (marker.X <= lastRight)
                    marker.IsShowing = false;

                if (marker.IsShowing)
                {
                    // Will be the minimum x position of the next marker.
                    lastRight = marker.X + marker.Width;
                    list[markerIndex] = marker;
                    markerIndex++;
                }
            }

            // Only shown labels were stored, so the array is trimmed to their count.
            Array.Resize(ref list, markerIndex);
            return list;
        }

        #endregion
    }
}
