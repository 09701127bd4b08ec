/*
 * Renders a route trace as one tall image on a canvas that the caller creates through the
 * AddinConverter delegate. DeleteActivity adds up the height of each section: a header, the hop
 * table, one latency graph per hop, optional comment lines and a footer. It creates the canvas
 * once and draws the sections from top to bottom, moving the origin down after each one so that
 * every section draws from its own local y = 0. Each hop graph is built by PrintMemory, which
 * first measures the margins into jk and then calls a fixed sequence of layer methods, each
 * wrapped in SaveState/RestoreState. The table is built by IncreaseReference, which draws the
 * header, the rows and cells, an optional closing row and the in-table graph column. Most size and
 * drawing steps are protected virtual, so a subclass can replace one layer or one height without
 * touching the rest.
 */
using LocalizationResources;
using NGraphics;
using System;
using System.Collections.Generic;
using System.Linq;
using Seldevel;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.ViewModel;

namespace CoreLib
{
    public partial class DomainEditor
    {
        /// <summary>
        /// Holds the four margins around each hop graph: uriPosition on the left, variableHeader on
        /// the right, childUserData on top and captionInstance on the bottom, as PrintMemory
        /// subtracts them to get the graph size. The constructor sets all four to 20, and
        /// DisposeToolbar overwrites them from text measurements on every graph drawn, so after
        /// drawing they hold the last graph's values.
        /// </summary>
        public DockingPaneToken jk;
        /// <summary>
        /// Taken from the site's TgvmCollection; its ForSummary flag switches the header labels,
        /// the hop badges and the in-table connectors, and its EffectiveMode picks the footer
        /// edition name.
        /// </summary>
        private VectorHelper viewModel;
        private ProjectHelper project;
        /// <summary>
        /// Supplies the latency warn and critical thresholds and the packet-loss scale that the
        /// graph bands, legend, badges and loss bars all compare against.
        /// </summary>
        private Seldevel.Settings.DisplaySettings displaySettings;
        private EmulatorSite site;
        /// <summary>
        /// Point size of the jl font; jm uses one point more for the header's value column.
        /// </summary>
        const int FontSize = 12;
        public DomainEditor(EmulatorSite emulatorSite, ProjectHelper projectHelper)
        {
            // These defaults only apply until the first call to PrintMemory, which replaces them
            // with measured values through DisposeToolbar.
            jk = new DockingPaneToken()
            {
                captionInstance = 20,
                uriPosition = 20,
                variableHeader = 20,
                childUserData = 20
            };
            project = projectHelper;
            site = emulatorSite;
            viewModel = site.TgvmCollection;
            displaySettings = site.Appearance;
        }

        const double BucketWidth = 1;
        const double LineWidth = 1;
        /// <summary>
        /// The table reserves two rows beyond the data rows, one for the column header at row 0 and
        /// one for the final-destination row that IncreaseReference may draw after the data.
        /// </summary>
        const double HeaderRowCount = 2;
        const double DashLength = 7;
        /// <summary>
        /// Used as the height of each comment line in DeleteActivity; the table row height comes
        /// from BatchBuildServer instead.
        /// </summary>
        const double RowHeight = 22;
        const double HeaderHeight = 66;
        const double FooterHeight = 22;
        /// <summary>
        /// The font family is chosen by the PackageLoader.RegisterPackage flag between two stored
        /// strings. Because the field is static, every instance shares the same font object.
        /// </summary>
        public static NGraphics.Font jl = new NGraphics.Font(PackageLoader.RegisterPackage ? StubToken.NavigateCondition(2048) : StubToken.NavigateCondition(2033), FontSize);
        public static NGraphics.Font jm = new NGraphics.Font(PackageLoader.RegisterPackage ? StubToken.NavigateCondition(2048) : StubToken.NavigateCondition(2033), (FontSize + 1));
        /// <summary>
        /// Called once by DeleteActivity with the page width and the summed height of all sections,
        /// so the canvas it returns must be at least that large.
        /// </summary>
        public delegate NGraphics.ICanvas AddinConverter(double width, double height);
        /// <summary>
        /// Table height is (data rows + header rows) × row height; for example, 5 rows give (5 + 2)
        /// × 22 = 154.
        /// </summary>
        public double ClearSymbol()
        {
            return (project.RowCount + HeaderRowCount) * BatchBuildServer();
        }
        /// <summary>
        /// Draws the whole page. Each section's drawing must run in the same order as its height
        /// was added, because the origin is only ever moved down and is never restored between
        /// sections.
        /// </summary>
        public void DeleteActivity(double width, double graphHeight, MethodService columnDefinitions, DeploymentSerializer columnStates, AddinConverter createCanvas)
        {
            // Hops are sorted by HopNumber so the graphs appear in route order; ToList fixes the
            // sequence for the count and the indexing below.
            var hops = viewModel.PrintMemory().OrderBy(hop => hop.HopNumber).ToList();
            double commentsHeight = 0.0;
            IList<IComment> comments = null;
            // Comments are taken only from the first hop after sorting. With no hops, comments
            // stays null and the comment section is left out entirely.
            if (hops.Count > 0)
            {
                comments = hops[0].AttachConnection(true);
                commentsHeight = comments.Count * RowHeight;
            }

            double headerHeight = AllocateSolution();
            double tableHeight = ClearSymbol();
            double graphsHeight = hops.Count * graphHeight;
            double footerHeight = ExtractTemplate();

            // Worked example: header 66, table for 5 rows 154, three hops at a graphHeight of 200
            // give 600, footer 22 and two comments 44, for a total of 886.
            double totalHeight = headerHeight + tableHeight + graphsHeight + footerHeight + commentsHeight;

            var canvas = createCanvas(width, totalHeight);

            // The background fill is bracketed by save and restore so that it leaves no state
            // behind before the first translation.
            canvas.SaveState();
            canvas.FillRectangle(0, 0, width, totalHeight, SelectionManager.categoryHeader);
            canvas.RestoreState();

            RegisterPackage(canvas, new Size(width, headerHeight));
            // Translations build on each other, so after this line y = 0 is the top of the table;
            // the same happens after the table, after each graph and after each comment.
            canvas.Translate(0, headerHeight);

            IncreaseReference(canvas, new Size(width, tableHeight), columnDefinitions, columnStates);
            canvas.Translate(0, tableHeight);

            for (int i = 0; i < hops.Count; ++i)
            {
                // Each graph receives the full page width and graphHeight; PrintMemory carves its
                // margins out of that size itself.
                PrintMemory(hops.ElementAt(i), canvas, new Size(width, graphHeight));
                canvas.Translate(0, graphHeight);
            }

            if (comments != null)
            {
                // Comments are listed oldest first. Each line holds the local-time date, a
                // separator string and the contents, drawn at y 19 inside its own 22-unit row.
                var sortedComments = comments.OrderBy(comment => comment.Date);
                foreach (var comment in sortedComments)
                {
                    string text = comment.Date.ToLocalTime().ToString() + StubToken.NavigateCondition(1743) + comment.Contents;
                    canvas.DrawText(text, new Rect(4, 19, width, RowHeight), jl, TextAlignment.Left, null, new SolidBrush(Colors.Black));
                    canvas.Translate(0, RowHeight);
                }
            }

            // The footer is drawn at the origin left by all the earlier translations, which is the
            // bottom ExtractTemplate reserved.
            CloneFile(canvas, new Size(width, footerHeight));
        }
        /// <summary>
        /// Rounds only the rectangle's position and leaves width and height as measured, so text
        /// starts on whole units; IncreaseTextFile uses it for the title and time labels.
        /// </summary>
        void QuoteActivator(ref Rect rect)
        {
            rect.X = Math.Round(rect.X);
            rect.Y = Math.Round(rect.Y);
        }
        /// <summary>
        /// Width-only text measurement, passed to the tick layout in CloseDialog so that tick
        /// spacing follows the real label widths.
        /// </summary>
        protected virtual double NavigateCondition(ICanvas canvas, NGraphics.Font font, string text)
        {
            return canvas.MeasureText(text, font).Width;
        }
        /// <summary>
        /// Appends a dashed line as MoveTo/LineTo pairs: each dash is dashLength long and is
        /// followed by a gap of the same length. The line counts as horizontal when both Y values
        /// match and as vertical otherwise, using start.X. offset shifts where the first dash
        /// starts. The last dash is clipped at the end point, and nothing is added when the start
        /// is not before the end. Example: 0 to 20 with dash 7 gives dashes 0–7 and 14–20.
        /// </summary>
        protected virtual void UpdateOutline(List<PathOp> ops, Point start, Point end, double dashLength, double offset = 0d)
        {
            bool horizontal = start.Y == end.Y;
            double from = horizontal ? start.X + offset : start.Y + offset;
            double to = horizontal ? end.X : end.Y;
            for (double position = from; position < to; position += dashLength * 2)
            {
                double dashEnd = Math.Min(position + dashLength, to);
                if (horizontal)
                {
                    ops.Add(new MoveTo(position, start.Y));
                    ops.Add(new LineTo(dashEnd, start.Y));
                }
                else
                {
                    ops.Add(new MoveTo(start.X, position));
                    ops.Add(new LineTo(start.X, dashEnd));
                }
            }
        }
        /// <summary>
        /// Header height; RegisterPackage also uses it to centre the legend vertically, so a
        /// subclass that changes it moves both.
        /// </summary>
        protected virtual double AllocateSolution()
        {
            return HeaderHeight;
        }
        /// <summary>
        /// Draws the header in three groups: a column of labels right-aligned to a shared edge, a
        /// column of values beside it, and a colour legend at the right edge. Every gap is derived
        /// from half of one label's text height.
        /// </summary>
        protected virtual void RegisterPackage(ICanvas canvas, Size size)
        {
            var forSummary = viewModel.ForSummary;
            var targetLabel = forSummary ? Strings.ScreenShotHeaderSummaryLabel : Strings.ScreenShotHeaderTargetLabel;
            var targetLabelMetrics = canvas.MeasureText(targetLabel, jl);

            var addressLabel = forSummary ? Strings.ScreenShotHeaderSummaryTargetCountLabel : Strings.ScreenShotHeaderIPLabel;
            var addressLabelMetrics = canvas.MeasureText(addressLabel, jl);

            var timeLabel = Strings.ScreenShotHeaderSamplesTimed;
            var timeLabelMetrics = canvas.MeasureText(timeLabel, jl);

            string targetName;
            string targetAddress;
            if (forSummary)
            {
                // In summary mode the name and count come from the summary object returned for the
                // site. When none is returned, a stored placeholder name is shown and the address
                // row is left empty.
                if (FormInfo.NavigateCondition(site) is var summary && summary != null)
                {
                    targetName = summary.Name;
                    // The address slot in summary mode shows the number of items returned by the
                    // summary's BatchBuildServer call, not an address.
                    targetAddress = summary.BatchBuildServer().Count.ToString();
                }
                else
                {
                    targetName = StubToken.NavigateCondition(1746);
                    targetAddress = string.Empty;
                }
            }
            else
            {
                targetName = project.GetTargetHost().PreferredName;
                targetAddress = project.GetTargetHost().IPAddress.ToString();
            }

            var targetNameMetrics = canvas.MeasureText(targetName, jm);
            var targetAddressMetrics = canvas.MeasureText(targetAddress, jm);

            // The time row shows the focus range from the left edge to the right edge in local
            // time, with both ends formatted by the same stored format string and joined by a
            // separator string.
            string timeRange = project.GraphTemporals.FocusLeftTime.ToLocalTime().ToString(StubToken.NavigateCondition(1898)) + StubToken.NavigateCondition(1901) + project.GraphTemporals.FocusRightTime.ToLocalTime().ToString(StubToken.NavigateCondition(1898));

            var timeRangeMetrics = canvas.MeasureText(timeRange, jl);

            // spacing is half a label height. It separates label rows and label from value, and
            // pads the legend from the right edge.
            double spacing = targetLabelMetrics.Size.Height / 2;

            // The shared right edge is the wider of the target and time labels plus spacing; each
            // label is placed at labelRight minus its own width, so all labels end at the same x.
            double labelRight = Math.Max(timeLabelMetrics.Width, targetLabelMetrics.Width) + spacing;
            var targetLabelRect = new Rect(labelRight - targetLabelMetrics.Width, targetLabelMetrics.Size.Height + spacing, targetLabelMetrics.Width, targetLabelMetrics.Size.Height);
            canvas.DrawText(targetLabel, targetLabelRect, jl, TextAlignment.Left, null, null);

            var addressLabelRect = new Rect(labelRight - addressLabelMetrics.Width, targetLabelRect.Bottom + spacing, addressLabelMetrics.Width, addressLabelMetrics.Size.Height);
            canvas.DrawText(addressLabel, addressLabelRect, jl, TextAlignment.Left, null, null);

            // The time row's Y is the address row's Y plus one label height and spacing, the same
            // step used between the first two rows.
            var timeLabelRect = new Rect(labelRight - timeLabelMetrics.Width, addressLabelRect.Y + targetLabelMetrics.Size.Height + spacing, timeLabelMetrics.Width, timeLabelMetrics.Size.Height);
            canvas.DrawText(timeLabel, timeLabelRect, jl, TextAlignment.Left, null, null);

            // Values start one spacing to the right of the label edge and reuse each label row's
            // Y. Name and address use the larger jm font, while the time range uses jl.
            var valueLeft = labelRight + spacing;
            var targetNameRect = new Rect(valueLeft, targetLabelRect.Y, targetNameMetrics.Width, targetNameMetrics.Size.Height);
            canvas.DrawText(targetName, targetNameRect, jm, TextAlignment.Left, null, null);

            var targetAddressRect = new Rect(valueLeft, addressLabelRect.Y, targetAddressMetrics.Width, targetAddressMetrics.Size.Height);
            canvas.DrawText(targetAddress, targetAddressRect, jm, TextAlignment.Left, null, null);

            var timeRangeRect = new Rect(valueLeft, timeLabelRect.Y, timeRangeMetrics.Width, timeRangeMetrics.Size.Height);
            canvas.DrawText(timeRange, timeRangeRect, jl, TextAlignment.Left, null, null);

            // Both legend numbers go through the same stored format string, one with the warn
            // threshold and one with the critical threshold.
            string warnText = string.Format(StubToken.NavigateCondition(1908), displaySettings.LatencyLevelWarn);
            var warnMetrics = canvas.MeasureText(warnText, jl);
            string criticalText = string.Format(StubToken.NavigateCondition(1908), displaySettings.LatencyLevelCritical);
            var criticalMetrics = canvas.MeasureText(criticalText, jl);
            const double legendTextSpace = 70;
            const double legendGap = legendTextSpace / 5;
            // The legend is as wide as both texts plus 70 units of slack; legendGap is 14. The
            // warn text starts two gaps from the left and the critical text starts one gap after
            // the warn text.
            double legendWidth = warnMetrics.Width + criticalMetrics.Width + legendTextSpace;

            const int barHeight = 8;
            double legendHeight = barHeight + warnMetrics.Size.Height + spacing;
            double legendLeft = size.Width - legendWidth - spacing;
            // The legend is centred on the header height from AllocateSolution rather than on
            // size.Height. Example: text height 16 and spacing 8 give legendHeight 32 and, with a
            // header of 66, a top of 33 − 16 = 17.
            var legendTop = AllocateSolution() / 2 - legendHeight / 2;

            var warnPoint = new Point(legendLeft + legendGap * 2, legendTop + warnMetrics.Size.Height);
            canvas.DrawText(warnText, warnPoint, jl, new SolidBrush(Colors.Black));
            var criticalPoint = new Point(warnPoint.X + warnMetrics.Width + legendGap, legendTop + warnMetrics.Size.Height);
            canvas.DrawText(criticalText, criticalPoint, jl, new SolidBrush(Colors.Black));

            // The colour bar sits at the bottom of the legend and is split into three equal
            // segments. They use the same three colours, in the same order, that IncreaseReference
            // uses for badges below warn, below critical and at or above critical.
            double barTop = legendTop + legendHeight - barHeight;
            double barWidth = legendWidth / 3;
            var goodRect = new Rect(legendLeft, barTop, barWidth, barHeight);
            canvas.FillRectangle(goodRect, SelectionManager.captionInstance);
            var warnRect = new Rect(legendLeft + barWidth, barTop, barWidth, barHeight);
            canvas.FillRectangle(warnRect, SelectionManager.variableHeader);
            var criticalRect = new Rect(legendLeft + barWidth * 2, barTop, barWidth, barHeight);
            canvas.FillRectangle(criticalRect, SelectionManager.firstName);
        }
        protected virtual double ExtractTemplate()
        {
            return 22;
        }
        /// <summary>
        /// Draws the footer: a 1-unit separator at y 0.5 so that it covers one pixel row, then one
        /// centred line of text.
        /// </summary>
        protected virtual void CloneFile(ICanvas canvas, Size size)
        {
            canvas.DrawLine(0, 0.5, size.Width, 0.5, Colors.LightGray, 1);

            string editionName = "";
            // A null view model counts as Unknown. Unknown and any other mode not listed below
            // leave the edition name as an empty string.
            LicenseStatusMode mode = viewModel?.EffectiveMode ?? LicenseStatusMode.Unknown;
            if (mode == LicenseStatusMode.Free)
            {
                editionName = Strings.EditionNameFree;
            }
            else if (mode == LicenseStatusMode.Standard)
            {
                editionName = Strings.EditionNameStandard;
            }
            else if (mode == LicenseStatusMode.Professional)
            {
                editionName = Strings.EditionNamePro;
            }

            string footerText = string.Format(Strings.ScreenShotFooterText, StubLoader.NavigateCondition.ToString(), editionName);
            TextMetrics footerMetrics = canvas.MeasureText(footerText, jl);
            // The text is centred horizontally. Its top is a third of the way down the free
            // vertical space, and the rectangle's Y adds one text height on top of that.
            double left = (size.Width - footerMetrics.Width) / 2;
            double top = (size.Height - footerMetrics.Size.Height) / 3;
            Rect footerRect = new Rect(left, top + footerMetrics.Size.Height, footerMetrics.Width, footerMetrics.Size.Height);
            canvas.DrawText(footerText, footerRect, jl, TextAlignment.Left, null, new SolidBrush(Colors.Black));
        }
        /// <summary>
        /// Fills the whole hop area, then paints the latency threshold bands inside the graph area.
        /// </summary>
        protected virtual void PrintAddin(DatabaseSet hop, ICanvas canvas, Size size, Size graphSize, float maxLatency)
        {
            canvas.SaveState();

            canvas.FillRectangle(0, 0, size.Width, size.Height, SelectionManager.outputCount);

            canvas.Translate(jk.uriPosition, jk.captionInstance);

            // Flipping both axes and then shifting back by the graph size places local (0,0) at
            // the graph's bottom-right corner, so each band grows upward from the bottom edge.
            // This lines up with the graph area because DisposeToolbar gives the top and bottom
            // margins the same value.
            canvas.Scale(-1, -1);
            canvas.Translate(-graphSize.Width, -graphSize.Height);

            canvas.FillRectangle(0, 0, graphSize.Width, graphSize.Height, SelectionManager.childLock);
            // Band heights are threshold / maxLatency × graph height, capped at the graph height.
            // Example: critical 200, warn 100, max 400 and height 100 give bands of 50 and 25. The
            // warn band is drawn last so that it stays visible over the lower half of the critical
            // band.
            canvas.FillRectangle(0, 0, graphSize.Width, Math.Min(graphSize.Height, displaySettings.LatencyLevelCritical / maxLatency * graphSize.Height), SelectionManager.nodeToken);
            canvas.FillRectangle(0, 0, graphSize.Width, Math.Min(graphSize.Height, displaySettings.LatencyLevelWarn / maxLatency * graphSize.Height), SelectionManager.lineInitialized);

            canvas.RestoreState();
        }
        /// <summary>
        /// Draws the horizontal dashed grid lines and their latency labels inside the graph area,
        /// with the origin at the graph's top-left corner.
        /// </summary>
        protected virtual void RegisterTextFile(DatabaseSet hop, ICanvas canvas, Size size, Size graphSize, double lineWidth, double offset)
        {
            canvas.SaveState();

            canvas.Translate(jk.uriPosition, jk.childUserData);

            // A zero period would make ticksPerPixel zero and break the division below. The
            // ten-minute replacement is written back to the hop, so it persists after drawing.
            if (hop.ViewPeriod.Ticks == 0)
            {
                hop.ViewPeriod = TimeSpan.FromMinutes(10);
            }

            long ticksPerPixel = (long)(hop.ViewPeriod.Ticks / graphSize.Width);

            double start = -1 * offset;
            // Converts the time between the hop's oldest possible time and the value computed for
            // its right edge into whole pixels, then folds it into the 7-unit dash cycle. The dash
            // pattern therefore keeps a fixed phase relative to time as the view moves. Example:
            // 23 pixels gives 23 % 7 = 2, and the dashes start at 7 − 2 = 5.
            double dashOffset = start + Math.Floor((double)((Utils.SolutionManagerBitmapScope.UpdateOutline(hop.ViewRightTime, ticksPerPixel) - hop.OldestPossibleTime).Ticks / ticksPerPixel));
            dashOffset %= 7;
            dashOffset = 7 - dashOffset;
            List<PathOp> ops = new List<PathOp>();
            // The scale supplies the Y position of each grid line and the latency step between
            // them. Label i reads (i + 1) × step followed by a suffix string, so with a step of 50
            // the labels are 50, 100, 150 and so on.
            var scale = hop.ListToolbox(displaySettings, graphSize.Height);
            double labelTop = double.NaN;
            Brush labelBrush = new SolidBrush(Color.FromHSB(0, 0, 0.03f, 0.17f));
            for (int i = 0; i < scale.LatencyHeights.Count; ++i)
            {
                float lineY = scale.LatencyHeights[i];

                UpdateOutline(ops, new Point(0, lineY), new Point(graphSize.Width, lineY), 7, dashOffset);

                string label = (i + 1) * scale.LatencyIncrement + StubToken.NavigateCondition(1919);
                // Each label sits 2 units below its line at x 5; the rectangle's Y adds the text
                // height.
                labelTop = scale.LatencyHeights[i] + 2f;
                TextMetrics labelMetrics = canvas.MeasureText(label, jl);
                canvas.DrawText(label, new Rect(5, labelTop + labelMetrics.Size.Height, labelMetrics.Width, labelMetrics.Size.Height), jl, TextAlignment.Left, null, labelBrush);
            }

            // All grid dashes are stroked as one path with a single pen.
            canvas.DrawPath(ops, new Pen(SelectionManager.addressID, lineWidth));

            canvas.RestoreState();
        }
        /// <summary>
        /// Plots one vertical stroke per sample bucket. The Y axis is flipped so that y = 0 is the
        /// graph's bottom, and x is shifted by offset + 1 so that buckets line up with the time
        /// alignment computed in PrintMemory.
        /// </summary>
        protected virtual void CleanComponent(DatabaseSet hop, ICanvas canvas, Size size, Size graphSize, double lineWidth, double offset, ProjectEventArgs[] samples, float maxLatency)
        {
            canvas.SaveState();

            canvas.Translate(jk.uriPosition, jk.childUserData);
            canvas.Scale(1, -1);
            canvas.Translate(offset + 1, -graphSize.Height);

            List<PathOp> notParticipatingOps = new List<PathOp>();
            List<PathOp> latencyOps = new List<PathOp>();
            List<PathOp> lossOps = new List<PathOp>();
            foreach (var sample in samples)
            {
                // Only non-null samples that pass the captionInstance flag and whose average is
                // not the LatencyValue.Skipped value are plotted.
                if (sample != null)
                {
                    if (sample.captionInstance)
                    {
                        if (sample.AverageLatency != LatencyValue.Skipped)
                        {
                            // With BucketWidth at 1, each bucket number maps to one unit of x.
                            double x = sample.BucketNumber / BucketWidth;
                            if (sample.HasNotParticipating)
                            {
                                notParticipatingOps.Add(new MoveTo(x, 0));
                                notParticipatingOps.Add(new LineTo(x, graphSize.Height));
                            }
                            if (sample.AverageLatency >= 0)
                            {
                                // The latency mark is a 2-unit tick whose bottom is at average /
                                // maxLatency × (height − 2). When a connector value is present,
                                // the bottom moves to that level, so the stroke links it to the
                                // tick. Example: average 50, max 100 and height 102 give 50–52; a
                                // connector of 30 turns this into 30–52.
                                double bottom = Math.Round(sample.AverageLatency / maxLatency * (graphSize.Height - 2));
                                double top = bottom + 2;
                                if (!float.IsNaN(sample.AverageLatencyConnector))
                                {
                                    bottom = Math.Round(sample.AverageLatencyConnector / maxLatency * (graphSize.Height - 2));
                                }
                                // Strokes whose top would pass the graph height are left out
                                // rather than clipped.
                                if (top <= graphSize.Height)
                                {
                                    latencyOps.Add(new MoveTo(x, bottom));
                                    latencyOps.Add(new LineTo(x, top));
                                }
                            }
                            if (sample.HasLostPackets)
                            {
                                // Loss height is LostPacketPc / the configured loss scale × graph
                                // height, capped at the graph height. It is 0 when loss graphing
                                // is off or the scale is not positive, which leaves a zero-length
                                // stroke.
                                double lossHeight = displaySettings.GraphPacketLoss && displaySettings.LostPacketPc > 0 ? Math.Min((double)sample.LostPacketPc / (double)displaySettings.LostPacketPc * graphSize.Height, graphSize.Height) : 0;
                                lossOps.Add(new MoveTo(x, 0));
                                lossOps.Add(new LineTo(x, lossHeight));
                            }
                        }
                    }
                }
            }

            // The three groups are drawn in a fixed order, so latency strokes end up over loss
            // strokes, which end up over the not-participating lines.
            canvas.DrawPath(notParticipatingOps, new Pen(SelectionManager.colorCollection, lineWidth));
            canvas.DrawPath(lossOps, new Pen(SelectionManager.childId, lineWidth));
            canvas.DrawPath(latencyOps, new Pen(SelectionManager.filterEnabled, lineWidth));

            canvas.RestoreState();
        }
        /// <summary>
        /// Draws one filled triangle per hop comment, with its apex on the graph's bottom edge and
        /// a 12-unit-wide base 12 units below, inside the bottom margin. x comes from the hop's
        /// Join for the comment date.
        /// </summary>
        void HideDatabase(DatabaseSet hop, ICanvas canvas, Size size)
        {
            canvas.SaveState();

            canvas.Translate(jk.uriPosition, size.Height - jk.captionInstance);

            foreach (var comment in hop.AttachConnection(false))
            {
                double x = hop.Join(comment.Date);
                List<PathOp> marker = new List<PathOp>
                {
                    new MoveTo(x, 0),
                    new LineTo(x - 6, 12),
                    new LineTo(x + 6, 12)
                };

                canvas.DrawPath(marker, null, new SolidBrush(new Color(1, 0, 0, 0.6f)));
            }

            canvas.RestoreState();
        }
        /// <summary>
        /// Lays out the time axis ticks under the graph, using label widths measured by
        /// NavigateCondition and the graph width rounded down to an integer.
        /// </summary>
        protected virtual void CloseDialog(DatabaseSet hop, ICanvas canvas, Size size, Size graphSize)
        {
            canvas.SaveState();

            canvas.Translate(jk.uriPosition, size.Height - jk.captionInstance);

            var ticks = hop.TickMarks.CloneFile(label => NavigateCondition(canvas, jl, label), (int)graphSize.Width);
            // The state is restored before the early return so that the save on entry is still
            // matched.
            if (ticks.Length == 0)
            {
                canvas.RestoreState();
                return;
            }

            List<PathOp> ops = new List<PathOp>();

            // The first label's height is used for every label. The gap puts labels a third of the
            // leftover bottom-margin space below the tick line.
            TextMetrics labelMetrics = canvas.MeasureText(ticks[0].Label, jl);
            var labelHeight = labelMetrics.Size.Height;
            double labelGap = (jk.captionInstance - labelHeight) / 3;

            var labelBrush = new SolidBrush(SelectionManager.firstHandler);
            foreach (var tick in ticks)
            {
                // The 5-unit mark is drawn at X + MarkOffset, while the label text starts at X.
                double x = tick.X + tick.MarkOffset;
                ops.Add(new MoveTo(x, 0));
                ops.Add(new LineTo(x, 5));
                canvas.DrawText(tick.Label, new Rect(tick.X, labelHeight + labelGap, tick.Width, labelHeight), jl, TextAlignment.Left, null, labelBrush);
            }
            canvas.DrawPath(ops, new Pen(SelectionManager.wrapperEnabled, 1));
            canvas.RestoreState();
        }
        /// <summary>
        /// Draws the graph frame. The margin strips are filled first, covering anything the earlier
        /// layers drew into the left or right margins.
        /// </summary>
        protected virtual void EnableDirectory(DatabaseSet hop, ICanvas canvas, Size size)
        {
            canvas.SaveState();
            canvas.FillRectangle(0, 0, jk.uriPosition, size.Height, SelectionManager.outputCount);
            canvas.FillRectangle(size.Width - jk.variableHeader, 0, jk.variableHeader, size.Height, SelectionManager.outputCount);
            canvas.DrawLine(0.5, 0.5, size.Width, 0.5, Colors.LightGray, 1);
            // The half-unit shift makes the 1-unit axis lines cover whole pixel rows and columns.
            canvas.Translate(0.5, 0.5);
            List<PathOp> ops = new List<PathOp>();
            ops.Add(new MoveTo(jk.uriPosition, jk.childUserData));
            // The left axis runs from the top margin down to halfway into the bottom margin. The
            // bottom axis starts halfway into the left margin, crosses to the graph's right edge
            // and drops halfway into the bottom margin, so each axis overhangs the corner.
            ops.Add(new LineTo(jk.uriPosition, size.Height - jk.captionInstance * 0.5));
            ops.Add(new MoveTo(jk.uriPosition * 0.5, size.Height - jk.captionInstance));
            ops.Add(new LineTo(size.Width - jk.variableHeader, size.Height - jk.captionInstance));
            ops.Add(new LineTo(size.Width - jk.variableHeader, size.Height - jk.captionInstance * 0.5));
            canvas.DrawPath(ops, new Pen(SelectionManager.currentVariable, 1));
            canvas.RestoreState();
        }
        /// <summary>
        /// Draws the graph's text: the title at the top left, the time label at the top right, the
        /// max and min latency values beside the left axis, the loss scale in the right margin, and
        /// the rotated axis titles.
        /// </summary>
        protected virtual void IncreaseTextFile(DatabaseSet hop, ICanvas canvas, Size size, float maxLatency)
        {
            canvas.SaveState();

            string hostName = hop.Host.FullDisplayName;
            string hopSuffix;
            // Hop 0 shows only the host name; any later hop appends a separator, the hop label,
            // another separator and the number.
            if (hop.HopNumber > 0)
            {
                hopSuffix = StubToken.NavigateCondition(1743) + Strings.TimeGraphHopLabel + StubToken.NavigateCondition(1743) + hop.HopNumber;
            }
            else
            {
                hopSuffix = "";
            }
            string title = hostName + hopSuffix;
            TextMetrics titleMetrics = canvas.MeasureText(title, jl);

            Rect titleRect = new Rect(2, jk.childUserData - 2, titleMetrics.Width, titleMetrics.Size.Height);
            QuoteActivator(ref titleRect);
            canvas.DrawText(title, titleRect, jl, TextAlignment.Left, null, new SolidBrush(SelectionManager.activeContainer));

            string timeLabel = hop.GraphTimeLabel;
            TextMetrics timeMetrics = canvas.MeasureText(timeLabel, jl);

            Rect timeRect = new Rect(size.Width - timeMetrics.Width - 2, jk.childUserData - 2, timeMetrics.Width, timeMetrics.Size.Height);
            QuoteActivator(ref timeRect);
            canvas.DrawText(timeLabel, timeRect, jl, TextAlignment.Left, null, new SolidBrush(SelectionManager.activeContainer));

            // The max label is rounded up, so 87.3 shows as 88. It is right-aligned 2 units left
            // of the graph's left edge.
            string maxText = Math.Ceiling(maxLatency).ToString();
            TextMetrics maxMetrics = canvas.MeasureText(maxText, jl);
            Point maxPoint = new Point(Math.Round(jk.uriPosition - maxMetrics.Width - 2), Math.Round(jk.childUserData + maxMetrics.Size.Height + 2));
            canvas.DrawText(maxText, maxPoint, jl, new SolidBrush(SelectionManager.activeContainer));

            string minText = StubToken.NavigateCondition(1926);
            TextMetrics minMetrics = canvas.MeasureText(minText, jl);
            Point minPoint = new Point(Math.Round(jk.uriPosition - minMetrics.Width - 2), Math.Round(size.Height - jk.captionInstance - 2));
            canvas.DrawText(minText, minPoint, jl, new SolidBrush(SelectionManager.activeContainer));

            string lossText = string.Empty;
            // With loss graphing off, an empty string is still measured and drawn, so the
            // positions below keep their values.
            if (displaySettings.GraphPacketLoss)
            {
                lossText = displaySettings.LostPacketPc.ToString();
            }
            TextMetrics lossMetrics = canvas.MeasureText(lossText, jl);
            Point lossPoint = new Point(Math.Round(size.Width - jk.variableHeader + 2), Math.Round(jk.childUserData + lossMetrics.Size.Height + 2));
            canvas.DrawText(lossText, lossPoint, jl, new SolidBrush(SelectionManager.categoryInitialized));

            // This nested save lets the rotation for the latency title be undone before the loss
            // title is placed.
            canvas.SaveState();

            string latencyAxisLabel = Strings.TimeGraphLatencyAxisLabel;
            TextMetrics latencyAxisMetrics = canvas.MeasureText(latencyAxisLabel, jl);
            // The latency title may use only the space between the max and min labels. It falls
            // back to the short text and then to nothing when it does not fit.
            double availableHeight = minPoint.Y - maxPoint.Y - maxMetrics.Size.Height - 2;
            if (latencyAxisMetrics.Width > availableHeight)
            {
                latencyAxisLabel = Strings.TimeGraphLatencyAxisLabelShort;
                latencyAxisMetrics = canvas.MeasureText(latencyAxisLabel, jl);
                if (latencyAxisMetrics.Width > availableHeight)
                {
                    latencyAxisLabel = string.Empty;
                }
            }

            // The origin moves to the middle of that space plus half the text width, and the -90°
            // rotation makes the text read bottom to top, centred on the gap. Example: max Y 40,
            // space 100 and width 60 give y = 40 + 51 + 30 = 121.
            canvas.Translate(Math.Round(jk.uriPosition - 2), Math.Round(maxPoint.Y + (availableHeight + 2) / 2 + latencyAxisMetrics.Width / 2));
            canvas.Rotate(-90);
            canvas.DrawText(latencyAxisLabel, new Point(0, 0), jl, new SolidBrush(SelectionManager.keywordsList));

            canvas.RestoreState();

            if (displaySettings.GraphPacketLoss)
            {
                canvas.SaveState();

                string lossAxisLabel = Strings.TimeGraphPacketLossLabel;
                TextMetrics lossAxisMetrics = canvas.MeasureText(lossAxisLabel, jl);
                // The loss title's space runs from the loss value down to the bottom margin.
                double lossAvailableHeight = size.Height - lossPoint.Y - jk.captionInstance - lossMetrics.Size.Height;
                if (lossAxisMetrics.Width > lossAvailableHeight)
                {
                    lossAxisLabel = Strings.TimeGraphPacketLossLabelShort;
                    TextMetrics shortLossAxisMetrics = canvas.MeasureText(lossAxisLabel, jl);
                    if (shortLossAxisMetrics.Width > lossAvailableHeight)
                    {
                        lossAxisLabel = string.Empty;
                    }
                }

                // The loss title is rotated +90° so it reads top to bottom in the right margin,
                // placed around the same vertical centre as the latency title.
                canvas.Translate(Math.Round(size.Width - jk.variableHeader + 2), Math.Round(maxPoint.Y + (availableHeight + 2) / 2 - latencyAxisMetrics.Width / 2));
                canvas.Rotate(90);
                canvas.DrawText(lossAxisLabel, new Point(0, 0), jl, new SolidBrush(SelectionManager.propStoreHandle));

                canvas.RestoreState();
            }

            // Matches the SaveState on entry.
            canvas.RestoreState();
        }
        /// <summary>
        /// Shows the focus range only in one interaction mode; every other mode returns without
        /// drawing anything.
        /// </summary>
        protected virtual void InsertToolbar(DatabaseSet hop, ICanvas canvas, Size size)
        {
            if (hop.GraphTemporals.InteractionMode != GroupSet.NetworkManager.childUserData)
            {
                return;
            }

            // Each edge is the fraction of the view period between that focus edge and the view's
            // right time, measured back from the right side of the full hop width. Example: a
            // 10-minute period with edges 6 and 2 minutes back, over width 500, gives x = 200 and
            // xEnd = 400.
            double left = (hop.ViewRightTime - hop.GraphTemporals.FocusLeftTime).Ticks / (double)hop.ViewPeriod.Ticks;
            double right = (hop.ViewRightTime - hop.GraphTemporals.FocusRightTime).Ticks / (double)hop.ViewPeriod.Ticks;

            double x = Math.Round(size.Width - size.Width * left);
            double xEnd = Math.Round(size.Width - size.Width * right);
            Rect focusRect = new Rect(x, 0, xEnd - x, size.Height);

            // Translucent bars mark the range in the top and bottom margins. This method changes
            // no canvas state, so it needs no save or restore.
            canvas.DrawRectangle(x - 1, 0, focusRect.Width + 1, jk.childUserData, null, new SolidBrush(ConditionEventArgs.NavigateCondition(FileStack.Join(StubToken.NavigateCondition(1929), 0.22f))));
            canvas.DrawRectangle(x - 1, size.Height - jk.captionInstance, focusRect.Width + 1, jk.childUserData, null, new SolidBrush(ConditionEventArgs.NavigateCondition(FileStack.Join(StubToken.NavigateCondition(1929), 0.22f))));

            List<PathOp> ops = new List<PathOp>();
            // Dashed vertical lines with 5-unit dashes run between the margins at both edges, each
            // pulled half a unit inward.
            UpdateOutline(ops, new Point(x + 0.5, jk.childUserData), new Point(x + 0.5, size.Height - jk.captionInstance), 5, 0);
            UpdateOutline(ops, new Point(xEnd - 0.5, jk.childUserData), new Point(xEnd - 0.5, size.Height - jk.captionInstance), 5, 0);
            canvas.DrawPath(ops, new Pen(ConditionEventArgs.NavigateCondition(FileStack.Join(StubToken.NavigateCondition(1929), 0.3f)), 2));
        }
        /// <summary>
        /// Measures the graph margins from stored strings: top and bottom are ceil(1.25 × the same
        /// text height), left is one string's width + 6 and right is another's width + 2. Example:
        /// a text height of 15 gives ceil(18.75) = 19. It needs a canvas to measure and runs before
        /// each graph.
        /// </summary>
        public void DisposeToolbar(ICanvas canvas)
        {
            jk.childUserData = Math.Ceiling(canvas.MeasureText(StubToken.NavigateCondition(1942), jl).Size.Height * 1.25);
            jk.uriPosition = Math.Ceiling(canvas.MeasureText(StubToken.NavigateCondition(1951), jl).Width + 6);
            jk.captionInstance = Math.Ceiling(canvas.MeasureText(StubToken.NavigateCondition(1942), jl).Size.Height * 1.25);
            jk.variableHeader = Math.Ceiling(canvas.MeasureText(StubToken.NavigateCondition(1960), jl).Width + 2);
        }
        public void PrintMemory(DatabaseSet hop, ICanvas canvas, Size size)
        {
            DisposeToolbar(canvas);

            // The graph size is the hop area minus the margins, with a minimum of 1 on each side
            // so later divisions by the width keep a positive divisor. Example: 600 × 200 with
            // margins L 40, R 30 and T/B 19 gives 530 × 162.
            Size graphSize = new Size(Math.Max(1, size.Width - jk.uriPosition - jk.variableHeader), Math.Max(1, size.Height - jk.childUserData - jk.captionInstance));

            // PlotPointCount is held at the graph's pixel width while samples and the latency
            // scale are fetched, and the earlier value is put back at the end of the method.
            int previousPointCount = hop.PlotPointCount;
            hop.PlotPointCount = (int)Math.Round(graphSize.Width);
            const double lineWidth = 1;
            TimeSpan remainder = Utils.SolutionManagerBitmapScope.UpdateOutline(hop.ViewRightTime, hop.TicksPerPoint) - hop.ViewRightTime;
            // The offset is the whole number of points between the hop's right time and the
            // aligned value computed for it; with lineWidth 1, the multiply and divide leave it
            // unchanged. Example: 2.5 points becomes 2.
            double offset = (remainder.Ticks / (double)hop.TicksPerPoint / lineWidth) * lineWidth;
            offset = Math.Floor(offset);
            offset /= lineWidth;
            ProjectEventArgs[] samples = hop.TestFile();
            float maxLatency = hop.HideSymbol();
            hop.ShowStore(true);

            // Layers are drawn bottom to top: bands, grid, samples, focus range, comment markers,
            // ticks, then the frame, which masks the side margins, and finally the labels, which
            // land on top of that mask.
            PrintAddin(hop, canvas, size, graphSize, maxLatency);
            RegisterTextFile(hop, canvas, size, graphSize, lineWidth, offset);
            CleanComponent(hop, canvas, size, graphSize, lineWidth, offset, samples, maxLatency);
            InsertToolbar(hop, canvas, size);
            HideDatabase(hop, canvas, size);
            CloseDialog(hop, canvas, size, graphSize);
            EnableDirectory(hop, canvas, size);
            IncreaseTextFile(hop, canvas, size, maxLatency);

            hop.PlotPointCount = previousPointCount;
        }
        /// <summary>
        /// Table row height. ClearSymbol uses it to reserve space and IncreaseReference uses it to
        /// draw, so the two stay in step.
        /// </summary>
        protected virtual double BatchBuildServer()
        {
            return 22;
        }
        /// <summary>
        /// Paints the header row white with lines along its top and bottom. A vertical separator
        /// goes at each column's left edge, including x 0, inset 2 units at both ends.
        /// </summary>
        protected virtual void ToggleStore(ICanvas canvas, Size size, IEnumerable<SymbolEventArgs> columns)
        {
            canvas.DrawRectangle(new Rect(size), null, new SolidBrush(Colors.White));

            var ops = new List<PathOp>();
            ops.Add(new MoveTo(0, 0.5));
            ops.Add(new LineTo(size.Width, 0.5));
            ops.Add(new MoveTo(0, size.Height - 0.5));
            ops.Add(new LineTo(size.Width, size.Height - 0.5));

            double x = 0;
            foreach (var column in columns)
            {
                ops.Add(new MoveTo(x, 2));
                ops.Add(new LineTo(x, size.Height - 2));
                x += column.DisplayState.Width;
            }

            canvas.DrawPath(ops, new Pen(Colors.LightGray, 1));
        }
        /// <summary>
        /// Draws one header cell: the column caption, placed like the cell text below it. The
        /// graph column also shows at its right edge the latency that edge stands for.
        /// </summary>
        protected virtual void Join(ICanvas canvas, Size size, SymbolEventArgs column, double maxLatency)
        {
            var referenceSize = canvas.MeasureText(StubToken.NavigateCondition(1967), jl).Size;
            double padding = referenceSize.Height;
            // Header and cell text share this vertical position: the reference height plus a third
            // of the remaining row height. Example: row 22 and padding 16 give 16 + 2 = 18.
            double top = padding + (size.Height - padding) / 3;
            string text = column.Definition.Caption ?? string.Empty;
            Size textSize = canvas.MeasureText(text, jl).Size;
            // Right-aligned columns keep half a padding from the right edge; all others keep half
            // a padding from the left edge.
            double left = column.Definition.Align == ActivatorSet.variableHeader ? size.Width - textSize.Width - (padding / 2) : padding / 2;
            canvas.DrawText(text, new Rect(left, top, size.Width, size.Height), jl, TextAlignment.Left, null, new SolidBrush(Colors.Black));

            // The graph column is recognised by this non-null lookup on its definition, the same
            // test IncreaseReference uses to hold that column back for FindNode.
            if (ResourceEditor.NavigateCondition(column.Definition) != null)
            {
                string maxText = LatencyValue.FormatRounded((float)maxLatency);
                double maxLeft = size.Width - canvas.MeasureText(maxText, jl).Width - (padding / 2);
                canvas.DrawText(maxText, new Rect(maxLeft, top, size.Width, size.Height), jl, TextAlignment.Left, null, new SolidBrush(Colors.Black));
            }
        }
        /// <summary>
        /// Paints one row white. Every row except the last gets a 3-unit light separator drawn just
        /// below its own area, on the boundary with the next row.
        /// </summary>
        protected virtual void SelectGroup(ICanvas canvas, Size size, int rowIndex, int rowCount)
        {
            canvas.DrawRectangle(new Rect(size), null, new SolidBrush(Colors.White));

            if (rowIndex != rowCount - 1)
            {
                canvas.DrawLine(0, size.Height + 0.5, size.Width, size.Height + 0.5, Colors.LightGray, 3);
            }
        }
        /// <summary>
        /// Draws one cell's text from the definition's formatting of the row, aligned by the
        /// column's setting.
        /// </summary>
        protected virtual void HideSymbol(ICanvas canvas, Size size, RegistryResolver row, SymbolEventArgs column)
        {
            string text = column.Definition.UpdateOutline(row);
            ActivatorSet alignment = column.Definition.Align;

            var referenceSize = canvas.MeasureText(StubToken.NavigateCondition(1967), jl).Size;
            double padding = referenceSize.Height;
            Size textSize;
            while (true)
            {
                textSize = canvas.MeasureText(text, jl).Size;

                // Only the column whose name matches the stored string is shortened. Characters
                // are dropped from the end, with no ellipsis, until text width + padding fits the
                // cell or the text is empty. Example: width 100 and padding 16 trim a 120-wide
                // text until it is 84 wide or less.
                if (!(column.Definition.Name == StubToken.NavigateCondition(1977) && (textSize.Width + padding) > size.Width && text.Length > 0))
                {
                    break;
                }

                text = text.Substring(0, text.Length - 1);
            }

            double top = padding + (size.Height - padding) / 3;
            double left;
            // Any alignment other than the two handled here is centred.
            if (alignment == ActivatorSet.captionInstance)
            {
                left = padding / 2;
            }
            else if (alignment == ActivatorSet.variableHeader)
            {
                left = size.Width - textSize.Width - (padding / 2);
            }
            else
            {
                left = (size.Width - textSize.Width) / 2;
            }

            canvas.DrawText(text, new Rect(left, top, size.Width, size.Height), jl, TextAlignment.Left, null, new SolidBrush(Colors.Black));
        }
        /// <summary>
        /// Draws the closing row shown once the final destination is reached. Columns are matched
        /// by name without regard to case; each matched column gets either a fixed round-trip
        /// label, the first start time, or its normal cell text. Unmatched columns stay empty.
        /// </summary>
        protected virtual void UnregisterDrive(ICanvas canvas, Size size, RegistryResolver row, IEnumerable<SymbolEventArgs> columns)
        {
            canvas.FillRectangle(new Rect(size), new SolidBrush(SelectionManager.categoryHeader));

            var referenceSize = canvas.MeasureText(StubToken.NavigateCondition(1967), jl).Size;
            double padding = referenceSize.Height;
            double top = padding + (size.Height - padding) / 3;

            double x = 0d;
            foreach (var column in columns)
            {
                if (column.Definition.Name.Equals(StubToken.NavigateCondition(1977), StringComparison.OrdinalIgnoreCase))
                {
                    string roundTripText = Strings.TraceGraphRoundTrip;
                    var roundTripMetrics = canvas.MeasureText(roundTripText, jl);
                    double textLeft = x + column.DisplayState.Width - roundTripMetrics.Width - padding;
                    Rect textRect = new Rect(textLeft, top, roundTripMetrics.Width, padding);
                    canvas.DrawText(roundTripText, textRect, jl, TextAlignment.Left, null, new SolidBrush(Colors.Black));
                }
                else if (column.Definition.Name.Equals(StubToken.NavigateCondition(1992), StringComparison.OrdinalIgnoreCase))
                {
                    string startedText = project.GraphTemporals.CloseDialog(row.Collector.FirstStartedAt);
                    var startedMetrics = canvas.MeasureText(startedText, jl);
                    // The start time is drawn only if it fits within the column width, and then at
                    // 65% opacity.
                    if (startedMetrics.Width <= column.DisplayState.Width)
                    {
                        double textLeft = x + column.DisplayState.Width - startedMetrics.Width - padding;
                        Rect textRect = new Rect(textLeft, top, startedMetrics.Width, padding);
                        canvas.DrawText(startedText, textRect, jl, TextAlignment.Left, null, new SolidBrush(Colors.Black.WithAlpha(0.65)));
                    }
                }
                else if (column.Definition.Name.Equals(StubToken.NavigateCondition(2003), StringComparison.OrdinalIgnoreCase))
                {
                    canvas.SaveState();

                    try
                    {
                        canvas.Translate(x, 0);
                        HideSymbol(canvas, new Size(column.DisplayState.Width, size.Height), row, column);
                    }
                    finally
                    {
                        canvas.RestoreState();
                    }
                }
                else if (column.Definition.Name.Equals(StubToken.NavigateCondition(2018), StringComparison.OrdinalIgnoreCase))
                {
                    canvas.SaveState();

                    try
                    {
                        canvas.Translate(x, 0);
                        // This column's cell is sized from the definition's AllocateSolution value
                        // rather than its display width.
                        HideSymbol(canvas, new Size(column.Definition.AllocateSolution, size.Height), row, column);
                    }
                    finally
                    {
                        canvas.RestoreState();
                    }
                }

                // x advances for every column, matched or not, so the next column starts at its
                // own edge.
                x += column.DisplayState.Width;
            }
        }
        /// <summary>
        /// Returns the point that lies distance units from the first point toward the second.
        /// Example: from (0,0) toward (3,4) with a distance of 2 gives (1.2, 1.6). When the two
        /// points coincide, Atan2 returns 0 and the point moves along +x.
        /// </summary>
        static void GenerateStub(double fromX, double fromY, double toX, double toY, double distance, out double x, out double y)
        {
            var angle = Math.Atan2(toY - fromY, toX - fromX);

            var dx = distance * Math.Cos(angle);
            var dy = distance * Math.Sin(angle);

            x = fromX + dx;
            y = fromY + dy;
        }
        /// <summary>
        /// Draws the hop table's graph column as one block spanning all rows: threshold bands or a
        /// no-sample fill, then per row a loss bar, a min–max range, an average circle and a cross
        /// for the last latency, and finally the lines linking the averages.
        /// </summary>
        protected virtual void FindNode(ICanvas canvas, Size size, List<RegistryResolver> rows, double rowHeight, double maxLatency, bool noSamples)
        {
            if (noSamples)
            {
                canvas.FillRectangle(new Rect(size), new SolidBrush(SelectionManager.colorCollection));
            }
            else
            {
                canvas.FillRectangle(new Rect(size), new SolidBrush(SelectionManager.propStoreList));
                // These are the horizontal counterparts of PrintAddin's bands: width = threshold /
                // maxLatency × column width, capped at the column width, with the warn band drawn
                // over the critical one.
                canvas.FillRectangle(new Rect(0, 0, Math.Min(displaySettings.LatencyLevelCritical / maxLatency * size.Width, size.Width), size.Height), new SolidBrush(SelectionManager.parentSyncObject));
                canvas.FillRectangle(new Rect(0, 0, Math.Min(displaySettings.LatencyLevelWarn / maxLatency * size.Width, size.Width), size.Height), new SolidBrush(SelectionManager.activeNames));
            }

            double halfRow = rowHeight / 2;
            var markerRatio = 0.4f;
            // For a 22-unit row, the marker radius is 4.4, the marker size 8.8 and the range tick
            // half-height round(3.52) = 4.
            double markerRadius = rowHeight * markerRatio / 2;
            double markerSize = markerRadius * 2;

            double rangeTickHeight = Math.Round((markerSize * 0.8f) / 2);

            // Leaving one marker size out of the plot width, together with the shift right by the
            // radius, keeps a marker at maxLatency inside the column.
            double plotWidth = size.Width - markerSize;

            List<PathOp> rangeOps = new List<PathOp>();
            List<PathOp> lastLatencyOps = new List<PathOp>();
            List<Point> averagePoints = new List<Point>();

            canvas.SaveState();
            canvas.Translate(Math.Round(markerRadius), 0);

            for (int i = 0; i < rows.Count; ++i)
            {
                var row = rows[i];
                // The row centre is rounded and then shifted by half a unit so that 1-unit lines
                // cover whole pixels. Example: row 2 at 22 units gives round(55) − 0.5 = 54.5.
                double y = (Math.Round(rowHeight * i + halfRow)) - 0.5;

                if (!noSamples && row.ShouldDrawPacketLoss)
                {
                    // The loss bar width is PacketLoss / the loss scale × column width, capped at
                    // the column width. It starts at −radius to cancel the shift, so it begins at
                    // the column's left edge.
                    double lossRatio = displaySettings.GraphPacketLoss == true && displaySettings.LostPacketPc > 0 ? (double)row.PacketLoss / (double)displaySettings.LostPacketPc : 0;
                    var lossWidth = Math.Min(lossRatio * size.Width, size.Width);
                    var lossRect = new Rect(-Math.Round(markerRadius), rowHeight * i, lossWidth, rowHeight);
                    // The fill is inset 2.5 from the row's top and bottom and the outline a
                    // further 1 on each side; the 0.1 minimum keeps the outline's size positive.
                    lossRect.Inflate(0, -2.5);
                    canvas.FillRectangle(lossRect, SelectionManager.currentSyncObject);
                    lossRect.Inflate(-1, -1);
                    var outlineRect = new Rect(lossRect.X, lossRect.Y, Math.Max(0.1, lossRect.Width), Math.Max(0.1, lossRect.Height));
                    canvas.StrokeRectangle(outlineRect, SelectionManager.logLength, 1);
                }

                if (displaySettings.DrawLineToShowMinMaxRange)
                {
                    // The range is drawn only when both ends are numbers and at least one of them
                    // is non-zero, as two end ticks joined by a horizontal line.
                    if (!float.IsNaN(row.Minimum) && !float.IsNaN(row.Maximum) && (row.Minimum != 0 || row.Maximum != 0))
                    {
                        var minX = Math.Round(plotWidth * (row.Minimum / (double)maxLatency));
                        rangeOps.Add(new MoveTo(minX, y - rangeTickHeight));
                        rangeOps.Add(new LineTo(minX, y + rangeTickHeight));

                        var maxX = Math.Round(plotWidth * (row.Maximum / (double)maxLatency));
                        rangeOps.Add(new MoveTo(maxX, y - rangeTickHeight));
                        rangeOps.Add(new LineTo(maxX, y + rangeTickHeight));

                        rangeOps.Add(new MoveTo(minX, y));
                        rangeOps.Add(new LineTo(maxX, y));
                    }
                }

                // Circles are stroked immediately, and their centres are kept for the connectors.
                // Rows with a NaN average are skipped, so the connectors join the nearest rows
                // that have averages.
                if (!float.IsNaN(row.Average))
                {
                    var averagePoint = new Point(plotWidth * (row.Average / maxLatency), y);
                    averagePoints.Add(averagePoint);
                    canvas.DrawEllipse(averagePoint.X - markerRadius, averagePoint.Y - markerRadius, markerSize, markerSize, new Pen(SelectionManager.nextFilter, 1));
                }

                if (!float.IsNaN(row.LastLatency))
                {
                    // The last latency is marked by the two diagonals of a marker-sized square,
                    // forming a cross.
                    double left = plotWidth * (row.LastLatency / maxLatency) - markerRadius;
                    double top = y - markerRadius;

                    double right = left + markerSize;
                    double bottom = top + markerSize;

                    lastLatencyOps.Add(new MoveTo(left, top));
                    lastLatencyOps.Add(new LineTo(right, bottom));

                    lastLatencyOps.Add(new MoveTo(right, top));
                    lastLatencyOps.Add(new LineTo(left, bottom));
                }
            }

            canvas.DrawPath(rangeOps, new Pen(SelectionManager.timerToken, 1));
            canvas.DrawPath(lastLatencyOps, new Pen(SelectionManager.childCaption, 1));

            // Connectors are drawn only outside summary mode and when there are at least two
            // averages. Each runs between the circle edges, trimmed by the radius at both ends, so
            // it does not cross into the circles.
            if (!viewModel.ForSummary && averagePoints.Count > 1)
            {
                List<PathOp> connectorOps = new List<PathOp>();

                for (int i = 0; i < averagePoints.Count - 1; ++i)
                {
                    Point current = averagePoints[i];
                    Point next = averagePoints[i + 1];

                    GenerateStub(current.X, current.Y, next.X, next.Y, markerRadius, out double x, out double y);
                    connectorOps.Add(new MoveTo(x, y));

                    GenerateStub(next.X, next.Y, current.X, current.Y, markerRadius, out x, out y);
                    connectorOps.Add(new LineTo(x, y));
                }

                canvas.DrawPath(connectorOps, new Pen(SelectionManager.nextFilter, 1));
            }

            canvas.RestoreState ();
        }
        /// <summary>
        /// Draws the hop table: the column layout, the header, the row backgrounds, every non-graph
        /// cell, an optional closing row, and the graph column last so it sits over the row
        /// backgrounds.
        /// </summary>
        public void IncreaseReference(ICanvas canvas, Size size, MethodService columnDefinitions, DeploymentSerializer columnStates)
        {
            var rows = project.PrintAddin();
            double rowHeight = BatchBuildServer();

            List<SymbolEventArgs> columns = new List<SymbolEventArgs>();

            if (columnStates != null)
            {
                // With saved states, only visible states with a non-negative Index are kept, in
                // Index order, and their saved widths are used. A state whose name matches no
                // definition gets a null Definition.
                columns.AddRange(columnStates.Where(state => !state.Hidden && state.Index >= 0).OrderBy(state => state.Index).Select(state => new SymbolEventArgs
                {
                    Definition = columnDefinitions.FirstOrDefault(definition => definition.Name == state.ColDefName),
                    DisplayState = state
                }));
            }
            else
            {
                var visibleDefinitions = columnDefinitions.Where(definition => definition.Visible).ToList();
                for (int i = 0; i < visibleDefinitions.Count; ++i)
                {
                    var definition = visibleDefinitions[i];
                    columns.Add(new SymbolEventArgs
                    {
                        Definition = definition,
                        DisplayState = new ColumnDisplayState
                        {
                            ColDefName = definition.Name,
                            Index = i,
                            Width = definition.AllocateSolution
                        },
                    });
                }

                // Without saved states, the width left over after the default widths is split
                // equally among the resizable columns. Example: width 800, defaults summing to 600
                // and two resizable columns give each of them 100 more.
                double remainingWidth = size.Width - columns.Sum(column => column.DisplayState.Width);

                int sizableCount = columns.Count(column => column.Definition.SizeAbility > 0);
                double extraWidth = remainingWidth / sizableCount;

                foreach (var column in columns.Where(column => column.Definition.SizeAbility > 0))
                {
                    column.DisplayState.Width += extraWidth;
                }
            }

            ToggleStore(canvas, new Size(size.Width, rowHeight), columns);

            // Data row i is drawn at (i + 1) × rowHeight, below the header at row 0.
            for (int i = 0; i < rows.Count; ++i)
            {
                canvas.SaveState();
                canvas.Translate(0, (i + 1) * rowHeight);
                SelectGroup(canvas, new Size(size.Width, rowHeight), i, rows.Count);
                canvas.RestoreState();
            }

            double x = 0;
            foreach (var column in columns)
            {
                canvas.SaveState();
                try
                {
                    Size headerSize = new Size(column.DisplayState.Width, rowHeight);
                    canvas.Translate(x, 0);
                    // The route's maximum latency goes to every header, and only the graph
                    // column's header displays it.
                    Join(canvas, headerSize, column, project.MaxRouteLatency);
                }
                finally
                {
                    canvas.RestoreState();
                }
                x += column.DisplayState.Width;
            }

            SymbolEventArgs graphColumn = null;
            double graphColumnX = 0d;
            for (int i = 0; i < rows.Count; ++i)
            {
                x = 0;
                foreach (var column in columns)
                {
                    // The graph column is skipped here but its position is remembered, so that
                    // FindNode can draw it once over all rows. If several columns pass this test,
                    // the last one found is used.
                    if (ResourceEditor.NavigateCondition(column.Definition) != null)
                    {
                        graphColumn = column;
                        graphColumnX = x;
                        x += column.DisplayState.Width;
                        continue;
                    }

                    canvas.SaveState();
                    try
                    {
                        Size cellSize = new Size(column.DisplayState.Width, rowHeight);
                        canvas.Translate(x, (i + 1) * rowHeight);

                        // The badge column is shifted 3 units right and narrowed to match. A badge
                        // is drawn only for a non-negative average on a non-empty host that has at
                        // least one packet.
                        if (CommandSerializer.NavigateCondition(column.Definition) != null)
                        {
                            canvas.Translate(3, 0);
                            cellSize.Width -= 3;

                            if (rows[i].Average >= 0)
                            {
                                if (!rows[i].Host.IsEmpty())
                                {
                                    if (rows[i].TotalPacketCount > 0)
                                    {
                                        float average = rows[i].Average;

                                        Color badgeColor = Colors.Clear;
                                        // The colour follows the thresholds: below warn, below
                                        // critical, otherwise the third colour. Example: warn 100,
                                        // critical 200 and average 150 give the middle colour.
                                        if (average < displaySettings.LatencyLevelWarn)
                                        {
                                            badgeColor = SelectionManager.captionInstance;
                                        }
                                        else if (average < displaySettings.LatencyLevelCritical)
                                        {
                                            badgeColor = SelectionManager.variableHeader;
                                        }
                                        else
                                        {
                                            badgeColor = SelectionManager.firstName;
                                        }

                                        var referenceMetrics = canvas.MeasureText(StubToken.NavigateCondition(1926), jl);
                                        double referenceWidth = referenceMetrics.Width;
                                        var hopMetrics = canvas.MeasureText(rows[i].Hop.ToString(), jl);
                                        double hopWidth = hopMetrics.Width;

                                        // In summary mode the hop width is forced to the reference
                                        // width, so the badge is always a plain circle.
                                        if (viewModel.ForSummary)
                                        {
                                            hopWidth = referenceWidth;
                                        }

                                        canvas.DrawEllipse(new Rect(0, 1, rowHeight - 2, rowHeight - 2), null, new SolidBrush(badgeColor));
                                        // A hop number wider than the reference string stretches
                                        // the badge into a pill: the left circle, a rectangle, and
                                        // the circle repeated further right by the extra width.
                                        if (hopWidth > referenceWidth)
                                        {
                                            canvas.DrawRectangle(new Rect((rowHeight - 2) / 2, 1, hopWidth - referenceWidth, rowHeight - 2), null, new SolidBrush(badgeColor));
                                            canvas.DrawEllipse(new Rect(hopWidth - referenceWidth, 1, rowHeight - 2, rowHeight - 2), null, new SolidBrush(badgeColor));
                                        }
                                    }
                                }
                            }
                        }

                        // Text is drawn in every non-badge column, and in the badge column only
                        // outside summary mode.
                        if (CommandSerializer.NavigateCondition(column.Definition) == null || !viewModel.ForSummary)
                        {
                            HideSymbol(canvas, cellSize, rows[i], column);
                        }
                    }
                    finally
                    {
                        canvas.RestoreState();
                    }

                    x += column.DisplayState.Width;
                }
            }

            if (project.FinalDestinationReached)
            {
                canvas.SaveState();
                try
                {
                    // The closing row goes in the slot after the last data row, 1 unit lower and 1
                    // unit shorter, and is filled from the last row's data.
                    canvas.Translate(0, (rows.Count + 1) * rowHeight + 1);
                    RegistryResolver lastRow = rows.Last();
                    UnregisterDrive(canvas, new Size(size.Width, rowHeight - 1), lastRow, columns);
                }
                finally
                {
                    canvas.RestoreState();
                }
            }

            if (graphColumn != null)
            {
                canvas.SaveState();
                try
                {
                    // The graph column starts below the header at its remembered x and spans every
                    // data row.
                    canvas.Translate(graphColumnX, rowHeight);
                    Size graphSize = new Size(graphColumn.DisplayState.Width, rowHeight * rows.Count);
                    FindNode(canvas, graphSize, rows, rowHeight, project.MaxRouteLatency, project.ZeroSamplesInSet);
                }
                finally
                {
                    canvas.RestoreState();
                }
            }
        }

        /// <summary>
        /// Pairs a column definition with its display state, whose width and index drive the
        /// layout; Definition can be null when a saved state names no known definition.
        /// </summary>
        protected class SymbolEventArgs
        {
            public BuilderToken Definition { get; set; }

            public ColumnDisplayState DisplayState { get; set; }
        }
    }
}
