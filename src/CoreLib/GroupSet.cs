/*
 * Keeps the state of a time-based view: an interaction mode, a time graph window, a focus window
 * and the span of known traces, with each window stored as a right edge plus a period. Setters act
 * only on a real change. They push the new value into dependent windows according to the current
 * mode and then raise a change event, so one assignment can cascade through several setters and
 * events. DateTime.MinValue marks an unset time.
 */
using System;
using System.Collections.Generic;

namespace CoreLib
{
    public class GroupSet
    {
        public enum NetworkManager : int
        {
            captionInstance,
            uriPosition,
            variableHeader,
            childUserData,
        }

        public event Action AllocateSolution;

        /// <summary>
        /// True in uriPosition and variableHeader, in captionInstance only while live scrolling,
        /// and false in childUserData.
        /// </summary>
        public bool InstantTraceGraphHostUpdates => InteractionMode == NetworkManager.uriPosition || InteractionMode == NetworkManager.variableHeader || (InteractionMode == NetworkManager.captionInstance && IsLiveScrolling);

        private static Dictionary<NetworkManager, string> modeNames = new Dictionary<NetworkManager, string>
        {
            { NetworkManager.uriPosition, "TRACE" },
            { NetworkManager.captionInstance, "RECORD" }
        };

        /// <summary>
        /// The dictionary is indexed directly, so variableHeader or childUserData throws
        /// KeyNotFoundException.
        /// </summary>
        public static string NavigateCondition(NetworkManager mode)
        {
            return GroupSet.modeNames[mode];
        }

        /// <summary>
        /// Case-insensitive substring search with the TRACE name checked first: "Record trace"
        /// gives uriPosition, "recording" gives captionInstance, and text with neither name gives
        /// null.
        /// </summary>
        public static NetworkManager? UpdateOutline(string text)
        {
            if (text.IndexOf(GroupSet.modeNames[NetworkManager.uriPosition], StringComparison.OrdinalIgnoreCase) >= 0)
                return NetworkManager.uriPosition;
            if (text.IndexOf(GroupSet.modeNames[NetworkManager.captionInstance], StringComparison.OrdinalIgnoreCase) >= 0)
                return NetworkManager.captionInstance;

            return null;
        }

        public NetworkManager InteractionMode
        {
            get => interactionMode;
            set
            {
                // This runs before the equality check, so assigning any value while in
                // childUserData or variableHeader saves the focus period, and entering either mode
                // later restores it.
                if (interactionMode == NetworkManager.childUserData || interactionMode == NetworkManager.variableHeader)
                    DefaultFocusPeriod = FocusPeriod;

                if (interactionMode != value)
                {
                    interactionMode = value;
                    if (value == NetworkManager.captionInstance)
                        FocusOnTimeGraph();
                    else
                    if (value == NetworkManager.uriPosition)
                        FocusOnAllTraces();
                    else
                    if (value == NetworkManager.variableHeader)
                    {
                        // Both lines go through setters, so CleanComponent may fire twice.
                        FocusRightTime = MostRecentTrace;
                        FocusPeriod = DefaultFocusPeriod;
                    }
                    else
                    if (value == NetworkManager.childUserData)
                        FocusPeriod = DefaultFocusPeriod;

                    if (AllocateSolution != null)
                        AllocateSolution();
                }
            }
        }
        private NetworkManager interactionMode;

        /// <summary>
        /// Writes the backing fields directly, so CleanComponent fires once for both changes.
        /// </summary>
        private void FocusOnTimeGraph()
        {
            if (FocusPeriod != TimeGraphPeriod || FocusRightTime != TimeGraphRightTime)
            {
                focusPeriod = TimeGraphPeriod;
                focusRightTime = TimeGraphRightTime;
                if (CleanComponent != null)
                    CleanComponent();
            }
        }

        /// <summary>
        /// Spans the focus from OldestTrace to MostRecentTrace; for example, 10:00 and 12:00 give a
        /// right edge of 12:00 and a period of two hours.
        /// </summary>
        private void FocusOnAllTraces()
        {
            if (FocusRightTime != MostRecentTrace || FocusLeftTime != OldestTrace)
            {
                focusRightTime = MostRecentTrace;
                focusPeriod = MostRecentTrace - OldestTrace;
                if (CleanComponent != null)
                    CleanComponent();
            }
        }

        public event Action CloneFile;

        public DateTime MostRecentTrace
        {
            get => mostRecentTrace;
            set
            {
                if (mostRecentTrace != value)
                {
                    mostRecentTrace = value;
                    // variableHeader moves only the right edge to the newest trace, while
                    // uriPosition recomputes the whole span.
                    if (InteractionMode == NetworkManager.variableHeader)
                        FocusRightTime = value;
                    else
                    if (InteractionMode == NetworkManager.uriPosition)
                        FocusOnAllTraces();
                    // In captionInstance mode the TimeGraphRightTime setter passes this on to
                    // FocusRightTime, so one assignment can raise CleanComponent, RegisterTextFile
                    // and CloneFile.
                    if (IsLiveScrolling)
                        TimeGraphRightTime = value;
                    if (CloneFile != null)
                        CloneFile();
                }
            }
        }
        /// <summary>
        /// No change logic: a new oldest time reaches the focus only through FocusOnAllTraces.
        /// </summary>
        public DateTime OldestTrace
        {
            get => oldestTrace;
            set => oldestTrace = value;
        }
        public event Action PrintAddin;

        public bool IsLiveScrolling
        {
            get => isLiveScrolling;
            set
            {
                if (isLiveScrolling != value)
                {
                    isLiveScrolling = value;
                    // Turning live scrolling on snaps the focus right edge in variableHeader and
                    // captionInstance, while turning it off leaves the focus where it is.
                    if (IsLiveScrolling)
                        if (InteractionMode == NetworkManager.variableHeader || InteractionMode == NetworkManager.captionInstance)
                            FocusRightTime = MostRecentTrace;
                    if (PrintAddin != null)
                        PrintAddin();
                }
            }
        }
        private bool isLiveScrolling;

        public event Action RegisterTextFile;

        public DateTime TimeGraphRightTime
        {
            get => timeGraphRightTime;
            set
            {
                if (timeGraphRightTime != value)
                {
                    timeGraphRightTime = value;
                    if (InteractionMode == NetworkManager.captionInstance)
                        FocusRightTime = value;
                    if (RegisterTextFile != null)
                        RegisterTextFile();
                }
            }
        }
        private DateTime timeGraphRightTime;

        public TimeSpan TimeGraphPeriod
        {
            get => timeGraphPeriod;
            set
            {
                if (timeGraphPeriod != value)
                {
                    timeGraphPeriod = value;
                    if (InteractionMode == NetworkManager.captionInstance)
                        FocusPeriod = value;
                    if (RegisterTextFile != null)
                        RegisterTextFile();
                }
            }
        }
        private TimeSpan timeGraphPeriod;

        public DateTime TimeGraphLeftTime
        {
            get
            {
                // Returning MinValue directly also avoids subtracting a positive period from
                // MinValue, which throws ArgumentOutOfRangeException.
                if (TimeGraphRightTime != DateTime.MinValue)
                    return TimeGraphRightTime - TimeGraphPeriod;
                return DateTime.MinValue;
            }
        }

        public event Action CleanComponent;

        public DateTime FocusRightTime
        {
            get => focusRightTime;
            set
            {
                if (focusRightTime != value)
                {
                    focusRightTime = value;
                    if (CleanComponent != null)
                        CleanComponent();
                }
            }
        }
        private DateTime focusRightTime;

        public TimeSpan DefaultFocusPeriod
        {
            get => defaultFocusPeriod;
            set => defaultFocusPeriod = value;
        }
        private TimeSpan defaultFocusPeriod;

        public TimeSpan FocusPeriod
        {
            get => focusPeriod;
            set
            {
                if (focusPeriod != value)
                {
                    focusPeriod = value;
                    if (CleanComponent != null)
                        CleanComponent();
                }
            }
        }
        private TimeSpan focusPeriod;

        public DateTime FocusLeftTime
        {
            get
            {
                if (FocusRightTime != DateTime.MinValue)
                    return FocusRightTime - FocusPeriod;
                return DateTime.MinValue;
            }
        }
        private DateTime mostRecentTrace, oldestTrace;

        public string CloseDialog(DateTime since)
        {
            // Both focus edges must be real times; otherwise the result is empty.
            if (FocusLeftTime != DateTime.MinValue && FocusLeftTime != DateTime.MaxValue
                && FocusRightTime != DateTime.MinValue && FocusRightTime != DateTime.MaxValue)
            {
                // A set since value that is later than the focus left edge moves the start
                // forward, and the comparison uses the values before local conversion.
                DateTime start = (since != DateTime.MinValue && FocusLeftTime < since) ? since.ToLocalTime() : FocusLeftTime.ToLocalTime();
                DateTime end = FocusRightTime.ToLocalTime();
                // shortRange is set when the two edges are under an hour apart, for example 14:10
                // to 14:50, and is passed for both edges.
                bool shortRange = (end - start) < TimeSpan.FromHours(1);
                return (
                    StoreEventArgs.RegisterPackage(start, StreamEventArgs.NavigateCondition(DateTime.Now - start, TimeSpan.FromDays(1)), shortRange) +
                   " - " +
                    StoreEventArgs.RegisterPackage(end, StreamEventArgs.NavigateCondition(DateTime.Now - end, TimeSpan.FromDays(1)), shortRange)
                    );
            }

            return string.Empty;
        }

        public void EnableDirectory()
        {
            // No events fire, and the mode, both periods and live scrolling stay as they are;
            // afterwards CloseDialog returns an empty string.
            timeGraphRightTime = focusRightTime = mostRecentTrace = oldestTrace = DateTime.MinValue;
        }
    }
}
