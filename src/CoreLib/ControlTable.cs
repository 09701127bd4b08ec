/*
 * Persists exception bundles to one JSON log file and packs log files into a zip. Bundles passed
 * to NavigateCondition go into a dataflow buffer. A long-running task started by the constructor
 * drains that buffer in batches and merges each batch into the file's ExceptionLogState;
 * UpdateOutline does the same merge at once on the caller's thread. Every file access goes through
 * OpenLogFile, which retries for about 500 ms before rethrowing. Dispose completes the buffer, and
 * the background loop ends once the buffer is empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Newtonsoft.Json;
using Utils;
using Seldevel.ExceptionManagement;

namespace CoreLib
{
    public class ControlTable : IDisposable
    {
        private string logFilePath;
        /// <summary>
        /// Total time OpenLogFile keeps retrying before it rethrows the last failure.
        /// </summary>
        private const double TimeoutMs = 500;
        private const double RetryDelayMs = 30;
        private BufferBlock<ExceptionBundle> bundleQueue;
        private ImageType initializer;
        /// <summary>
        /// Nothing in this class sets this event, so waiting on it is a timed pause of RetryDelayMs
        /// between open attempts.
        /// </summary>
        private Lazy<ManualResetEventSlim> waitEvent;

        public ControlTable(string logFilePath, ImageType initializer)
        {
            this.bundleQueue = new BufferBlock<ExceptionBundle>();
            this.waitEvent = new Lazy<ManualResetEventSlim>(() => new ManualResetEventSlim());
            this.logFilePath = logFilePath;
            this.initializer = initializer;

            // Bundles posted before this task starts stay in the buffer until the loop drains
            // them.
            Task.Factory.StartNew(this.ProcessQueue, TaskCreationOptions.LongRunning);
        }

        public void NavigateCondition(ExceptionBundle bundle)
        {
            // After Dispose has completed the buffer, Post returns false and the bundle is
            // dropped.
            this.bundleQueue.Post(bundle);
        }

        public void UpdateOutline(ExceptionBundle bundle)
        {
            // Writes synchronously; because the log is opened exclusively, this call and the
            // background writer take turns, and a wait over TimeoutMs throws to the caller.
            this.WriteBundles(new ExceptionBundle[1] { bundle });
        }

        /// <summary>
        /// Returns the zip bytes plus deferred truncation actions, or null if building the archive
        /// fails outright.
        /// </summary>
        public FileManager AllocateSolution(IEnumerable<OutlineResolver> additionalLogFiles = null)
        {
            try
            {
                using (var ms = new System.IO.MemoryStream())
                {
                    var toCloseLogFileStreams = new List<Action>();
                    // leaveOpen keeps the memory stream usable after the archive is disposed.
                    using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                    {
                        var logFiles = new List<OutlineResolver>();
                        if (additionalLogFiles != null)
                            logFiles.AddRange(additionalLogFiles);
                        // The own log is added unless an entry already points at it, compared by
                        // full path.
                        if (!logFiles.Any(this.IsOwnLogFile))
                            logFiles.Add(new OutlineResolver(Path.GetFileName(this.logFilePath), this.logFilePath));
                        foreach (var lf in logFiles)
                        {
                            // A file that cannot be opened or read is left out of the zip without
                            // error.
                            try
                            {
                                string fileName = lf.FileName;
                                string filePath = lf.FilePath;
                                using (var logStream = this.OpenLogFile(filePath))
                                using (var streamReader = new StreamReader(logStream, Encoding.UTF8))
                                {
                                    string content = streamReader.ReadToEnd();
                                    using (Stream fileStream = zip.CreateEntry(fileName, CompressionLevel.Fastest).Open())
                                    using (StreamWriter sw = new StreamWriter(fileStream))
                                        sw.Write(content);
                                }
                                // The own log is not truncated here; the truncation is wrapped as
                                // an action that FileManager receives.
                                if (filePath == this.logFilePath)
                                    toCloseLogFileStreams.Add(() =>
                                    {
                                        using (var logStream = this.OpenLogFile(filePath, true))
                                        {
                                            logStream.SetLength(0); // Truncate
                                            logStream.Flush();
                                        }
                                    });
                            }
                            catch
                            {
                            }
                        }
                    }
                    // The archive has been disposed by this point, so its central directory is
                    // already in the stream.
                    return new FileManager(ms.ToArray(), toCloseLogFileStreams);
                }
            }
            catch
            {
                return null;
            }
        }

        private void ProcessQueue()
        {
            FunctionSiteBitmapScope.NavigateCondition(StubToken.NavigateCondition(66889));

            try
            {
                // Opening with OpenOrCreate creates the file if it is missing, and the initializer
                // runs once before any bundle is written.
                using (this.OpenLogFile(this.logFilePath, true))
                    this.initializer(this.logFilePath);
            }
            catch { }
            // Blocks until an item arrives or the buffer completes; returns false only when it is
            // completed and empty, ending the loop.
            while (this.bundleQueue.OutputAvailableAsync().GetAwaiter().GetResult())
            {
                try
                {
                    // Drains everything queued right now, so a burst of posts costs one
                    // read-modify-write of the file.
                    if (this.bundleQueue.NavigateCondition(out IList<ExceptionBundle> bundlesList))
                        this.WriteBundles(bundlesList.ToArray());
                }
                catch (Exception)
                {
                    // After a failed write, everything still queued is discarded, together with
                    // the failed batch.
                    this.bundleQueue.TryReceiveAll(out _);
                }
            }
        }

        /// <summary>
        /// Read, merge and rewrite all happen under a single exclusive handle, so no other writer
        /// can interleave.
        /// </summary>
        private void WriteBundles(params ExceptionBundle[] bundles)
        {
            using (var fileStream = this.OpenLogFile(this.logFilePath, true))
            using (var streamReader = new StreamReader(fileStream, Encoding.UTF8))
            {
                string json = streamReader.ReadToEnd();
                var logState = this.ParseLogState(json);
                this.MergeBundles(logState, bundles);
                string newJson = JsonConvert.SerializeObject(logState, Formatting.Indented);
                // The file is truncated and rewound before writing, so shorter JSON leaves no
                // stale tail.
                fileStream.SetLength(0);
                fileStream.Flush();
                fileStream.Position = 0;
                using (var streamWriter = new StreamWriter(fileStream, Encoding.UTF8))
                    streamWriter.Write(newJson);
            }
        }

        /// <summary>
        /// Null, blank or unparsable content yields an empty state, which the next write then
        /// overwrites.
        /// </summary>
        private ExceptionLogState ParseLogState(string json)
        {
            ExceptionLogState ls = null;
            if (string.IsNullOrWhiteSpace(json))
                ls = new ExceptionLogState();
            else
            {
                try
                {
                    ls = JsonConvert.DeserializeObject<ExceptionLogState>(json);
                }
                catch (Exception)
                {
                    ls = new ExceptionLogState();
                }
            }
            return ls;
        }

        /// <summary>
        /// For each bundle, the stored bundle with the same hash is replaced, so only the latest
        /// one is kept, and its timestamp is added to that hash's history. For example, two bundles
        /// with hash H at t1 and t2 in one batch leave one stored bundle (t2) and add t1 and t2 to
        /// H's timestamps.
        /// </summary>
        private void MergeBundles(ExceptionLogState logState, ExceptionBundle[] bundles)
        {
            foreach (var bundle in bundles)
            {
                var occurrence = logState.Occurrences.FirstOrDefault(o => o.ExceptionHash == bundle.StackTraceHash);
                if (occurrence == null)
                {
                    occurrence = new ExceptionOccurrence() { ExceptionHash = bundle.StackTraceHash };
                    logState.Occurrences.Add(occurrence);
                }
                int removed = logState.Bundles.RemoveAll(b => b.StackTraceHash == bundle.StackTraceHash);
                logState.Bundles.Add(bundle);
                occurrence.OccurrenceTimestamps.Add(bundle.DateTimeOccured);
            }
        }

        /// <summary>
        /// A writable open creates the file and shares nothing; a read-only open needs an existing
        /// file and allows other readers.
        /// </summary>
        private System.IO.FileStream OpenLogFile(string path, bool writable = false)
        {
            var startTime = DateTime.UtcNow;
            Exception lastException = null;
            while (true)
            {
                try
                {
                    return writable ? File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None)
                                 : File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                }
                catch (Exception ex)
                {
                    lastException = ex;
                }
                // With a 30 ms pause against a 500 ms window, roughly sixteen attempts fit before
                // the last exception is thrown.
                this.waitEvent.Value.Wait(TimeSpan.FromMilliseconds(ControlTable.RetryDelayMs));
                if ((DateTime.UtcNow - startTime).TotalMilliseconds >= ControlTable.TimeoutMs)
                    throw lastException;
            }
        }
        public void Dispose()
        {
            // Already queued bundles are still written by the loop; this call does not wait for
            // them.
            this.bundleQueue.Complete();
        }
        /// <summary>
        /// This is an iterator, so the file is read only when enumeration starts; a failed read
        /// gives an empty sequence.
        /// </summary>
        public IEnumerable<ExceptionBundle> CleanComponent(long lastCloudId)
        {
            string json = null;
            try
            {
                using (var fileStream = this.OpenLogFile(this.logFilePath))
                using (var streamReader = new StreamReader(fileStream, Encoding.UTF8))
                    json = streamReader.ReadToEnd();
            }
            catch
            {
            }
            var logState = this.ParseLogState(json);
            var exceptionBundles = logState.Bundles;
            foreach (ExceptionBundle exceptionBundle in exceptionBundles)
            {
                // Returns only IDs strictly above lastCloudId; with 5, IDs 3 and 5 are skipped and
                // 7 is returned.
                if (exceptionBundle.CloudID <= lastCloudId)
                    continue;
                yield return exceptionBundle;
            }
        }

        private bool IsOwnLogFile(OutlineResolver logFile)
        {
            // Comparing full paths makes relative and absolute forms of the same file match.
            return Path.GetFullPath(logFile.FilePath) == Path.GetFullPath(this.logFilePath);
        }
    }
}

namespace CoreLib
{
    internal static class PaneContext
    {
        /// <summary>
        /// Takes every item available right now without waiting, and returns false when none was
        /// available.
        /// </summary>
        public static bool NavigateCondition<T>(this IReceivableSourceBlock<T> source, out IList<T> items)
        {
            var received = new List<T>();
            var item = default(T);
            while (source.TryReceive(out item))
            {
                received.Add(item);
            }
            items = received;
            return items.Count > 0;
        }
    }
}
