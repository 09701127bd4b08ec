using NGraphics;

namespace CoreLib
{
    /// <summary>
    /// Colours of the screenshot image (DomainEditor): background, the good/warn/critical latency
    /// bands and badges, the graph lines and markers, and the text.
    /// </summary>
    internal static class SelectionManager
    {
        // Backgrounds
        internal static readonly Color categoryHeader = Colors.White;
        internal static readonly Color outputCount = Colors.White;

        // Good, warn and critical badges and legend bars
        internal static readonly Color captionInstance = new Color(0.30, 0.69, 0.31, 1);
        internal static readonly Color variableHeader = new Color(1.00, 0.76, 0.03, 1);
        internal static readonly Color firstName = new Color(0.90, 0.22, 0.21, 1);

        // Latency bands behind a hop graph: above critical, up to critical, up to warn
        internal static readonly Color childLock = new Color(1.00, 0.88, 0.88, 1);
        internal static readonly Color nodeToken = new Color(1.00, 0.96, 0.80, 1);
        internal static readonly Color lineInitialized = new Color(0.90, 0.97, 0.90, 1);

        // The same bands behind the table's graph column
        internal static readonly Color propStoreList = new Color(1.00, 0.88, 0.88, 1);
        internal static readonly Color parentSyncObject = new Color(1.00, 0.96, 0.80, 1);
        internal static readonly Color activeNames = new Color(0.90, 0.97, 0.90, 1);

        // Hop graph lines: grid, not participating, loss, latency
        internal static readonly Color addressID = new Color(0.03, 0.03, 0.03, 0.17);
        internal static readonly Color colorCollection = new Color(0.75, 0.75, 0.75, 1);
        internal static readonly Color childId = new Color(0.90, 0.10, 0.10, 1);
        internal static readonly Color filterEnabled = new Color(0.13, 0.39, 0.80, 1);

        // Time axis ticks, their labels and the graph frame
        internal static readonly Color firstHandler = new Color(0.25, 0.25, 0.25, 1);
        internal static readonly Color wrapperEnabled = new Color(0.60, 0.60, 0.60, 1);
        internal static readonly Color currentVariable = new Color(0.50, 0.50, 0.50, 1);

        // Text: titles and values, loss text, axis labels (latency, loss)
        internal static readonly Color activeContainer = Colors.Black;
        internal static readonly Color categoryInitialized = new Color(0.90, 0.10, 0.10, 1);
        internal static readonly Color keywordsList = new Color(0.13, 0.39, 0.80, 1);
        internal static readonly Color propStoreHandle = new Color(0.90, 0.10, 0.10, 1);

        // Table graph column: loss bar fill and outline, average marker, min-max range, last latency
        internal static readonly Color currentSyncObject = new Color(0.90, 0.10, 0.10, 0.6);
        internal static readonly Color logLength = new Color(0.60, 0.00, 0.00, 1);
        internal static readonly Color nextFilter = new Color(0.13, 0.39, 0.80, 1);
        internal static readonly Color timerToken = new Color(0.20, 0.20, 0.20, 0.8);
        internal static readonly Color childCaption = new Color(0.00, 0.00, 0.00, 1);
    }
}
