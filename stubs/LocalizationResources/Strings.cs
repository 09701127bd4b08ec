// Stand-in for LocalizationResources (the user interface's localized string table), not served by any registry: it holds no translations, so each string reads as its own resource name, the fallback of a resource lookup that finds nothing. Only the strings callers use.
namespace LocalizationResources
{
    public static class Strings
    {
        public static string EditionNameFree => nameof(EditionNameFree);

        public static string EditionNamePro => nameof(EditionNamePro);

        public static string EditionNameStandard => nameof(EditionNameStandard);

        public static string ScreenShotFooterText => nameof(ScreenShotFooterText);

        public static string ScreenShotHeaderIPLabel => nameof(ScreenShotHeaderIPLabel);

        public static string ScreenShotHeaderSamplesTimed => nameof(ScreenShotHeaderSamplesTimed);

        public static string ScreenShotHeaderSummaryLabel => nameof(ScreenShotHeaderSummaryLabel);

        public static string ScreenShotHeaderSummaryTargetCountLabel => nameof(ScreenShotHeaderSummaryTargetCountLabel);

        public static string ScreenShotHeaderTargetLabel => nameof(ScreenShotHeaderTargetLabel);

        public static string TimeGraphHopLabel => nameof(TimeGraphHopLabel);

        public static string TimeGraphLatencyAxisLabel => nameof(TimeGraphLatencyAxisLabel);

        public static string TimeGraphLatencyAxisLabelShort => nameof(TimeGraphLatencyAxisLabelShort);

        public static string TimeGraphPacketLossLabel => nameof(TimeGraphPacketLossLabel);

        public static string TimeGraphPacketLossLabelShort => nameof(TimeGraphPacketLossLabelShort);

        public static string TraceGraphRoundTrip => nameof(TraceGraphRoundTrip);
    }
}
