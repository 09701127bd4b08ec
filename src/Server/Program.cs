using System;
using System.IO;
using System.Threading;
using Remoting;

namespace Server
{
    /// <summary>
    /// The start: creates the server's parts over one data folder and runs until Ctrl-C.
    /// Usage: Server [dataFolder] [port]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var dataFolder = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CoreLibServer");
            var port = args.Length > 1 ? int.Parse(args[1]) : 0;
            Directory.CreateDirectory(dataFolder);
            Console.WriteLine("Data folder: " + dataFolder);

            ContractHelper.Init(ConstructType.ServerAndClient, new[] { typeof(CoreLib.LatencyValue).Assembly });
            var transport = new TcpServerTransport(port);
            transport.Start();
            Console.WriteLine("Remoting transport on 127.0.0.1:" + transport.Port);

            // The exception log in the data folder; bundles that clients forward through the
            // boundary-exception service are written to it.
            var exceptionLog = new CoreLib.ControlTable(Path.Combine(dataFolder, "ExceptionLog.json"), path => { });
            var boundaryExceptions = new CoreLib.MenuManager(transport);
            boundaryExceptions.StrandedServerException += exceptionLog.NavigateCondition;

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            Console.WriteLine("Running; Ctrl-C stops.");
            stop.Wait();
            transport.Dispose();
            exceptionLog.Dispose();
            return 0;
        }
    }
}
