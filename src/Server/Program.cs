using System;
using System.IO;
using System.Threading;
using CoreLib;
using LicenseServer;
using Remoting;
using Seldevel.Alerts;
using Seldevel.Alerts.Actions;
using Seldevel.Alerts.Conditions;
using Seldevel.ExceptionManagement;
using Seldevel.Settings;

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
            var dataFolder = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CoreLibServer"));
            var port = args.Length > 1 ? int.Parse(args[1]) : 0;
            Directory.CreateDirectory(dataFolder);
            // The product profile names its folders relative to the working folder.
            Directory.SetCurrentDirectory(dataFolder);
            Console.WriteLine("Data folder: " + dataFolder);

            Seldevel.Common.RemoteHelper.Init(ConstructType.ServerAndClient);
            var transport = new TcpServerTransport(port);
            transport.Start();
            Console.WriteLine("Remoting transport on 127.0.0.1:" + transport.Port);

            // The exception log in the data folder; bundles that clients forward through the
            // boundary-exception service and the errors of the services below are written to it.
            var exceptionLog = new CoreLib.ControlTable(Path.Combine(dataFolder, "ExceptionLog.json"), path => { });
            var boundaryExceptions = new CoreLib.MenuManager(transport);
            boundaryExceptions.StrandedServerException += exceptionLog.NavigateCondition;
            Action<Exception> logError = ex => exceptionLog.NavigateCondition(new ExceptionBundle(ex));

            // Licence: the client of the licence server posts to the stand-in on this machine.
            var licenseServer = new LicenseServerStandIn();
            CommandTable.childUserData = licenseServer.Url;
            var licenseService = new LineInfo(new LicenseStateStore(dataFolder), transport);
            Presentation.Current = new Presentation(licenseService);
            licenseService.AllocateSolution += logError;
            // Decides the licence from the stored state (trial, key, free) and applies it.
            licenseService.EnableDirectory();
            Console.WriteLine("Licence mode: " + licenseService.GetCurrent().EffectiveMode);

            var settings = new SettingStorage(dataFolder, ReadResourceFile);
            settings.EnsureDefaultSettingsCreated(licenseService.GetCurrent().EffectiveMode);
            // Cloud Connect (licence activation, agent links): the refusing stand-in on this machine.
            var cloudConnect = new CloudConnect.CloudConnectStandIn();
            var serverSettings = settings.GetServerSettings();
            serverSettings.CloudServerSettings.CloudConnectUrl = cloudConnect.Url;
            settings.SaveServerSettings(serverSettings);

            var storage = NodeEditor.PrintMemory<SQLitePCL.SQLite3Provider_e_sqlite3>(() => settings.GetServerSettings().FlexStoragePeriod, dataFolder, false, null, logError);

            var stop = new ManualResetEventSlim();
            var pingServer = new NetworkEventArgs(StubLoader.ProductInfo, transport, settings, storage, () => stop.Set());
            pingServer.GetCurrentLicense = () => (DatabaseScope)licenseService.GetCurrent();
            pingServer.HideSymbol += logError;
            pingServer.UnregisterDrive += logError;
            pingServer.DisposeToolbar(() => new ToolboxStream(() => new PingSender(), () => new ArpTableReader(), () => AddinSite.Instance));
            Console.WriteLine("Ping server started");

            // The alert store is the one the session storage keeps on its master file.
            var alertSystem = new AlertSystem(((TreeNodeSettings)storage.MasterStorage).AlertStorage, pingServer, licenseService, transport);
            RegisterAlertTypes(alertSystem);
            alertSystem.ContextException += logError;
            Console.WriteLine("Alert system started");

            var screens = new ScreenService.ScreenServer(new ScreenService.FolderCommandScope(), transport);
            Console.WriteLine("Screen service started");

            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            Console.WriteLine("Running; Ctrl-C stops.");
            stop.Wait();
            pingServer.Dispose();
            storage.Dispose();
            transport.Dispose();
            licenseServer.Dispose();
            cloudConnect.Dispose();
            exceptionLog.Dispose();
            return 0;
        }

        /// <summary>
        /// The settings' resource files (MetaUI references and templates) are read from beside the program.
        /// </summary>
        public static string ReadResourceFile(string path, bool required)
        {
            var file = Path.Combine(AppContext.BaseDirectory, path);
            if (File.Exists(file))
                return File.ReadAllText(file);
            if (required)
                throw new FileNotFoundException(file);
            return null;
        }

        static void RegisterAlertTypes(AlertSystem alerts)
        {
            // The first condition registered is the default condition type.
            Condition<LatencyOverTimeCondition>(alerts);
            Condition<LatencySampleCountCondition>(alerts);
            Condition<MOSCondition>(alerts);
            Condition<RouteChangedCondition>(alerts);
            Condition<RouteHasIPCondition>(alerts);
            Condition<TimerCondition>(alerts);
            Action<LogToFile>(alerts);
            Action<WebRestCall>(alerts);
            Action<SendEmail>(alerts);
            Action<AddComment>(alerts);
            Action<ModifySummary>(alerts);
            Action<PlaySound>(alerts);
            Action<TrayNotification>(alerts);
            Action<RouteAdjustment>(alerts);
            Action<SaveImage>(alerts);
            Action<SavePP2Action>(alerts);
            Action<ScriptedAlertAction>(alerts);
        }

        static void Condition<T>(AlertSystem alerts) where T : AlertCondition, new()
        {
            var condition = new T();
            alerts.RegisterConditionFactory<T>(condition.TypeID, condition.TypeName);
        }

        static void Action<T>(AlertSystem alerts) where T : AlertAction, new()
        {
            var action = new T();
            alerts.AlertActions.Add(action.TypeID, new AlertActionType { ID = action.TypeID, Name = action.TypeName, Constructor = () => new T() });
        }
    }
}
