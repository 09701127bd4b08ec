/*
 * Checks whether a SQLite file passes a single-query test, queues file paths for one shared
 * background worker, and wraps a SqliteConnection so that command creation, transaction start and
 * close run under a lock. DeploymentScope runs one external process per packet request, one
 * request at a time. It reads the process's standard output and records on the request a reply
 * address with latency, a reply address alone, or a timeout. Listeners are told through
 * OnPacketResponse after each request, and through ContextException when a request throws.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using SQLitePCL;
using Seldevel.PacketGenerator;
using Seldevel.Settings;

namespace CoreLib
{
    public partial class MenuFactory
    {
        public MenuFactory()
        {
        }

        /// <summary>
        /// A missing file counts as passing and returns true without touching the database.
        /// Otherwise the result is true only when the query's first row has a first column that
        /// ConditionDictionary.NavigateCondition accepts.
        /// </summary>
        public bool NavigateCondition<TProvider>(string path, BuilderType onError = null) where TProvider : ISQLite3Provider, new()
        {
            if (!File.Exists(path))
            {
                return true;
            }
            // Assigned on every call that finds the file, before the connection is created,
            // replacing any provider stored there earlier.
            NodeEditor.HideDatabase = new TProvider();
            bool result = false;
            try
            {
                using (SqliteConnection sqliteConnection = NodeEditor.GenerateStub(path, false))
                using (SqliteCommand sqliteCommand = sqliteConnection.CreateCommand())
                {
                    sqliteConnection.Open();
                    sqliteCommand.CommandText = StubToken.NavigateCondition(55014);
                    using (SqliteDataReader sqliteDataReader = sqliteCommand.ExecuteReader())
                    {
                        // Only the first row is read, so an empty result set leaves the result
                        // false.
                        if (sqliteDataReader.Read() && ConditionDictionary.NavigateCondition(sqliteDataReader.GetString(0), StubToken.NavigateCondition(55053)))
                        {
                            result = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is logged and handed to onError, but the method still returns false,
                // so callers cannot tell an error from a failed match.
                Console.WriteLine(VectorContext.NavigateCondition(StubToken.NavigateCondition(55058), ex.Message));
                if (onError != null)
                {
                    onError(ex);
                }
            }
            return result;
        }

        /// <summary>
        /// Starts from AddinStream.captionInstance, and EnsureWorker only starts a new worker while
        /// this field is null.
        /// </summary>
        private static Task workerTask = AddinStream.captionInstance;

        /// <summary>
        /// Static and shared by every MenuFactory instance, so all callers feed one collection of
        /// paths.
        /// </summary>
        public static BlockingCollection<string> aaz = new BlockingCollection<string>();

        private static object syncRoot = new object();

        private void StartWorker()
        {
            // LongRunning asks the scheduler for a dedicated thread rather than a pool thread,
            // which suits a worker that blocks for a long time.
            workerTask = Task.Factory.StartNew(RunWorker, TaskCreationOptions.LongRunning);
        }

        internal static void RegisterPackage(string filePath)
        {
            MenuFactory factory = new MenuFactory();
            // Duplicate paths are skipped by scanning the items currently in the collection.
            if (!aaz.Contains(filePath))
            {
                aaz.Add(filePath);
            }
            // A new instance is made on each call, but the worker task is static, so every call
            // shares the same worker.
            factory.EnsureWorker(filePath);
        }

        private void EnsureWorker(string filePath)
        {
            // The path was already queued by RegisterPackage, so a missing file leaves it queued
            // without starting a worker.
            if (!File.Exists(filePath))
            {
                return;
            }
            if (workerTask == null)
            {
                StartWorker();
            }
        }

        private void RunWorker()
        {
            AllocateSolution();
        }
    }

    /// <summary>
    /// Each override below takes a per-instance lock, so threads sharing one connection cannot
    /// interleave command creation, transaction start and close.
    /// </summary>
    public class DomainAttribute : SqliteConnection
    {
        private object syncRoot = new object();

        public DomainAttribute(string connectionString): base(connectionString)
        {
            // Commands are not disposed automatically when the connection closes (Microsoft.Data.Sqlite
            // keeps them), so callers must dispose the commands they create.
        }

        public override SqliteCommand CreateCommand()
        {
            object obj = this.syncRoot;
            bool lockTaken = false;
            try
            {
                Monitor.Enter(obj, ref lockTaken);
                return base.CreateCommand();
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(obj);
                }
            }
        }

        public override SqliteTransaction BeginTransaction(IsolationLevel isolationLevel)
        {
            object obj = this.syncRoot;
            bool lockTaken = false;
            try
            {
                Monitor.Enter(obj, ref lockTaken);
                // A new transaction is begun only when none is active; otherwise
                // ClientInfo.captionInstance is returned.
                return (Transaction == null) ? base.BeginTransaction(isolationLevel) : ClientInfo.captionInstance;
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(obj);
                }
            }
        }

        public override void Close()
        {
            lock (this.syncRoot)
            {
                // The open transaction is disposed and Transaction is replaced before the base
                // close runs, all under the same lock as BeginTransaction.
                if (Transaction != null)
                {
                    Transaction.Dispose();
                    Transaction = ClientInfo.captionInstance;
                }
                base.Close();
            }
        }

        public SqliteTransaction NavigateCondition()
        {
            return Transaction;
        }
    }

    public class DriveDictionary : IPacketGeneratorSettings
    {
        public DriveDictionary()
        {
        }
    }

    public class DeploymentScope : IPacketGenerator
    {
        public DeploymentScope()
        {
        }

        /// <summary>
        /// A plain stored value; nothing in this class updates it as packets go out.
        /// </summary>
        public decimal PacketsSent
        {
            get
            {
                return packetsSent;
            }
            set
            {
                packetsSent = value;
            }
        }

        public Action ThreadPrioritySetter
        {
            get
            {
                return threadPrioritySetter;
            }
            set
            {
                threadPrioritySetter = value;
            }
        }

        public bool IsOverScheduled
        {
            get
            {
                return false;
            }
        }

        public event MemoryTable ContextException;

        public event EventHandler<PacketInformation> OnPacketResponse;

        /// <summary>
        /// The same CancellationTokenSource is kept for the life of the object, so a token taken by
        /// Start after Stop is already cancelled.
        /// </summary>
        public void Stop()
        {
            if (!started)
            {
                return;
            }
            started = false;
            cancellation.Cancel();
        }

        public void Start()
        {
            started = true;
            cancellationToken = cancellation.Token;
        }

        public void EnsureStarted()
        {
            if (!started)
            {
                Start();
            }
        }

        /// <summary>
        /// The four placeholders are replaced in a fixed order: rounded timeout seconds, hop,
        /// target and packet size. Math.Round rounds halves to even, so 2.6 s becomes "3" and 2.5 s
        /// becomes "2".
        /// </summary>
        private string FormatCommand(string template, IPAddress target, TimeSpan timeout, ushort hop, int packetSize)
        {
            return template.Replace(StubToken.NavigateCondition(55147), Math.Round(timeout.TotalSeconds).ToString()).Replace(StubToken.NavigateCondition(55166), hop.ToString()).Replace(StubToken.NavigateCondition(55177), target.ToString()).Replace(StubToken.NavigateCondition(55194), packetSize.ToString());
        }

        private void ApplyResult(PacketInformation packetInfo, string output)
        {
            if (output.Contains(StubToken.NavigateCondition(55207)))
            {
                // With a limit of three pieces and empty entries removed, array[1] is the text
                // between the first two separators. IPAddress.Parse throws if that text is not an
                // address, and SendPackets catches the exception and raises ContextException.
                string[] array = output.Split(new string[]
                {
                    StubToken.NavigateCondition(55250), StubToken.NavigateCondition(217)
                }, 3, StringSplitOptions.RemoveEmptyEntries);
                IPAddress iPAddress = IPAddress.Parse(array[1]);
                packetInfo.SetDidReplyNow();
                packetInfo.SetReplyAddress(iPAddress);
            }
            else if (output.Contains(StubToken.NavigateCondition(55261)))
            {
                string[] array = output.Split(new string[]
                {
                    StubToken.NavigateCondition(55261), StubToken.NavigateCondition(1919)
                }, 3, StringSplitOptions.RemoveEmptyEntries);
                // float.Parse uses the current culture, so the decimal separator in the output
                // must match it.
                float latency = float.Parse(array[1]);
                packetInfo.SetLatency(latency);
                // This branch treats the target itself as the replier.
                packetInfo.SetReplyAddress(packetInfo.TargetAddress);
            }
            else
            {
                // Output containing neither marker is recorded as a timeout.
                packetInfo.SetDidTimeout();
            }
        }

        /// <summary>
        /// Requests are handled one after another, and each waits for its process output before the
        /// next begins. Because the method is async void, callers cannot await it. A failing
        /// request raises ContextException with a null second argument, and the loop continues with
        /// the next request.
        /// </summary>
        public async void SendPackets(params PacketInformation[] packetRequests)
        {
            PacketInformation[] array = packetRequests;
            for (int i = 0; i < array.Length; i++)
            {
                PacketInformation packetInfo = array[i];
                try
                {
                    string text = FormatCommand(StubToken.NavigateCondition(148816), packetInfo.TargetAddress, packetInfo.Timeout, packetInfo.Hop, packetInfo.PacketSize);
                    // Splitting at the first space separates the program name from its arguments.
                    // A command with no space leaves parts[1] out of range, and the exception
                    // lands in the catch below.
                    string[] parts = text.Split(new char[] { ' ' }, 2);
                    Process process = new Process();
                    process.StartInfo = new ProcessStartInfo
                    {
                        FileName = parts[0],
                        Arguments = parts[1],
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        UseShellExecute = false
                    };
                    // The send time is taken before Start, so the measured time includes process
                    // startup.
                    packetInfo.SetSentNow();
                    process.Start();
                    // The read completes when the process closes standard output. A process still
                    // running at that point is killed.
                    string result = await process.StandardOutput.ReadToEndAsync();
                    if (!process.HasExited)
                    {
                        process.Kill();
                    }
                    ApplyResult(packetInfo, result);
                    // Raised only after ApplyResult has filled in the outcome, so handlers see the
                    // reply or timeout state.
                    if (OnPacketResponse != null)
                    {
                        OnPacketResponse(this, packetInfo);
                    }
                }
                catch (Exception ex)
                {
                    if (ContextException != null)
                    {
                        ContextException(ex, null);
                    }
                }
            }
        }

        private decimal packetsSent;

        private Action threadPrioritySetter;

        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();

        private CancellationToken cancellationToken;

        private bool started;

        private const string PingCommandTemplate = "ping -n -c 1 -t {hop} -W {timeout} {target}";
    }

    public class DeviceSite : SettingsBase, IPacketGeneratorSettings
    {
        public DeviceSite()
        {
        }
    }
}
