/*
 * Renders a timegraph, a tracegraph or both for the collector's target host and saves the result
 * as a PNG file in SaveFolder. SaveImageFile gets the path from GetFilePath, then calls
 * GetScreenshot. GetScreenshot builds a display provider from the ping server, the license and the
 * default display settings, loads the collector's data, and focuses the view on the last OfLast
 * seconds ending at the newest trace. It draws onto a canvas obtained from the
 * CreatePlatformCanvas delegate, which must be assigned before any image is drawn.
 */
using NGraphics;
using CoreLib;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using MetaUI;
using Utils;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.Actions
{
    public class SaveImage : AlertAction
    {
        public SaveImage()
        {
        }

        /// <summary>
        /// The drawing surface comes from this delegate, which takes the pixel size requested by
        /// GetScreenshot.
        /// </summary>
        public delegate IImageCanvas CreatePlatformCanvasDelegate(Size size);
        public delegate void PP2ExportPlatformInfoDelegate(out string machineInfo, out Pp2Platform platform, 
            out string os, out string build);

        /// <summary>
        /// TypeID *must* correspond to the strings used in the UI's load/save routines for alerts.
        /// Was historically used as a descriminator for derivatives vs. serialization classnames, 
        /// but we now rely on strongly defined reflected types
        /// </summary>
        public override string TypeID
        {
            get { return "SaveImage"; }
        }

        public override string TypeName
        {
            get { return "Save Image"; }
        }

        [Setting()]
        public string SaveFolder { get; set; }

        /// <summary>
        /// Image width in pixels. It also sets the timegraph's plot point count, so the default of
        /// 1400 gives 1400 points.
        /// </summary>
        [Setting(1400, notMaxiOnly: true)]
        public double ImageWidth { get; set; }

        /// <summary>
        /// Height used for timegraph-only and combined images. Tracegraph-only images take their
        /// height from the printer.
        /// </summary>
        [Setting(400, notMaxiOnly: true)]
        public double TimegraphHeight { get; set; }

        /// <summary>
        /// Length of the displayed window in seconds, converted with TimeSpan.FromSeconds. The
        /// default of 3600 shows one hour.
        /// </summary>
        [Setting(3600, notMaxiOnly: true)]
        public double OfLast { get; set; }

        [Setting(true, notMaxiOnly: true)]
        public bool IncludeTimegraph { get; set; }

        [Setting()]
        public bool IncludeTracegraph { get; set; }

        [MetaSettingIgnore]
        public CreatePlatformCanvasDelegate CreatePlatformCanvas { get; set; }

        [MetaSettingIgnore]
        public PP2ExportPlatformInfoDelegate PP2ExportPlatformInfo { get; set; }

        /// <summary>
        /// Async 'Start' code
        /// </summary>
        protected override void PerformStart()
        {
            // no op
        }

        /// <summary>
        /// Async trigger behavior
        /// </summary>
        public override void PerformAction(AlertEvaluationState state, bool didChange, ITraceEventArgs traceEventArgs)
        {
            SaveImageFile();
        }

        private string GetFilePath()
        {
            var reference = this.Collector;
            var host = reference.GetTargetHost();
            string nameBit = "";
            // The name is the target host's preferred name plus the local time to the second, then
            // ".png". Two saves in the same second produce the same name, and the second save
            // replaces the first because the file is opened with FileMode.Create.
            string fileName = PathSanitizer.Sanitize(
                nameBit + reference.TargetHost.PreferredName + "." + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".png", "~", false);

            var outPath = Path.Combine(SaveFolder, fileName);

            if (!Directory.Exists(SaveFolder))
            {
                var dirInfo = Directory.CreateDirectory(SaveFolder);
            }

            return outPath;
        }

        /// <summary>
        /// Provides test trigger behavior
        /// </summary>
        /// <returns>
        /// null if success;
        /// message describing error if error occurred
        /// </returns>
        public override string PerformTestAlert()
        {
            dynamic result = new JObject();

            // Computed outside the try, so a path error is thrown rather than reported.
            // SaveImageFile computes its own path, which may differ from the one returned if the
            // second changes in between.
            var outPath = GetFilePath();
            result["filePath"] = WindowQueue.NavigateCondition(outPath);

            try
            {
                SaveImageFile();
            }
            catch (Exception ex)
            {
                result["message"] = WindowQueue.NavigateCondition(ex.Message);
            }

            return result.ToString();
        }

        /// <summary>
        /// Async 'Stop' code
        /// </summary>
        protected override void PerformStop()
        {
            // no op
        }

        public IImageCanvas GetScreenshot(TimeSpan ofLast, double sizeWidth, double sizeHeight,
            IPingServer pingServer, ILicenseService licenseService, ICollector collector, IHost host,
            bool includeTimegraph, bool includeTracegraph,
            string fileName)
        {
            // GetAwaiter().GetResult() blocks on the async calls and rethrows the original
            // exception rather than an AggregateException.
            var statDefs = pingServer.GetAllHostStatDefs().GetAwaiter().GetResult();
            var ent = pingServer.IsMagnetoEnabledAsync().GetAwaiter().GetResult();
            var statDefLookup = new SolutionConverter(statDefs);
            var entities = OptionsInfo.CreateAddins(StreamList.uriPosition, licenseService.GetCurrent().EffectiveMode, 
                ent, null);
            entities.StatDefs = statDefLookup;

            var settings = DisplaySettings.GetDefaults();
            // The scheduling callback runs each action immediately and ignores the delay, so work
            // the provider schedules happens synchronously during this call.
            var provider = new DiskEventArgs(pingServer, licenseService, 
                settings, new Seldevel.Settings.GeneralSettings(),
                entities, (action, timeDelay) => 
                {
                    action();
                });

            // Errors the provider raises are reported through the action's context instead of
            // being thrown here.
            provider.RegisterTextFile += (Exception ex) =>
            {
                TriggerContextException(ex);
            };

            provider.DeployGroup(collector, false);

            var timeRange = provider.BatchBuildBuilder();
            // Focus, default focus and timegraph periods all equal ofLast, with the right edge and
            // newest trace set to the end of the range from BatchBuildBuilder.
            provider.Records.DefaultFocusPeriod = ofLast;
            provider.Records.FocusPeriod = ofLast;

            provider.Records.TimeGraphPeriod = ofLast;
            provider.Records.TimeGraphRightTime = timeRange.End;
            provider.Records.MostRecentTrace = timeRange.End;
            provider.Records.OldestTrace = timeRange.Start;

            DatabaseSet timegraph = null;
            ProjectHelper tracegraph = null;

            try
            {
                if (includeTimegraph)
                {
                    timegraph = provider.ShowMemory(host);
                    // One plot point per pixel column of the image width.
                    timegraph.PlotPointCount = (int)(sizeWidth);
                    timegraph.ShowStore(true);
                }

                if (includeTracegraph)
                {
                    tracegraph = provider.TraceGraphViewModel;
                    tracegraph.UnregisterDrive(timeRange.End);
                }
                var printer = new DomainEditor(provider, tracegraph);

                IImageCanvas canvas = null;
                // If neither graph is included, canvas stays null and SaveImageFile writes no
                // file.
                if (includeTimegraph && includeTracegraph)
                {
                    printer.DeleteActivity(sizeWidth, sizeHeight, entities, null, 
                        (double w, double h) =>
                        {
                            // Scale factor 1, so the canvas is exactly the w by h the printer
                            // requests.
                            var px = 1;

                            canvas = CreatePlatformCanvas(new Size(w * px, h * px));
                            canvas.Scale(px);

                            return canvas;
                        });
                }
                else if (includeTracegraph)
                {
                    // In this case the height comes from the printer and sizeHeight is not used.
                    var availHeight = printer.ClearSymbol();
                    var size = new Size(sizeWidth, availHeight);
                    canvas = CreatePlatformCanvas(size);
                    printer.IncreaseReference(canvas, size, entities, DiskToken.captionInstance);
                }
                else if (includeTimegraph)
                {
                    var size = new Size(sizeWidth, sizeHeight);
                    canvas = CreatePlatformCanvas(size);
                    printer.PrintMemory(timegraph, canvas, size);
                }

                return canvas;
            }
            finally
            {
                if (tracegraph != null)
                    tracegraph.QuoteActivator();
                if (timegraph != null)
                    timegraph.Dispose();
            }
        }

        public void SaveImageFile()
        {
            var ofLast = TimeSpan.FromSeconds(OfLast);
            var sizeWidth = ImageWidth;
            var sizeHeight = TimegraphHeight;
            var reference = Collector;
            var host = reference.GetTargetHost();

            var outPath = GetFilePath();
            var canvas = GetScreenshot(ofLast, sizeWidth, sizeHeight, this.PingServer,
                this.LicenseService, reference, host,
                this.IncludeTimegraph, this.IncludeTracegraph, outPath);

            // A null canvas means no file is created.
            if (canvas != null)
            {
                using (var memoryStream = new System.IO.MemoryStream())
                {
                    // FileMode.Create replaces any existing file with the same name.
                    using (var fileStream = new System.IO.FileStream(outPath, FileMode.Create))
                    {
                        var image = canvas.GetImage();
                        image.SaveAsPng(memoryStream);
                        // Rewinds the stream after SaveAsPng. Without this, CopyTo would start at
                        // the end of the stream and copy nothing.
                        memoryStream.Position = 0;
                        memoryStream.CopyTo(fileStream);
                    }
                }
            }
        }

    }
}
