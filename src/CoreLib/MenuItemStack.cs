using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CoreLib
{
    public static class MenuItemStack
    {
        public class RegistrySettings
        {
            public string Path { get; set; }
            public string Description { get; set; }
        }

        /// <summary>
        /// Gathers the agent health status within a time limit.
        /// </summary>
        /// <param name="instance">The controller instance to retrieve information from</param>
        /// <param name="cancellationToken">Cancellation token to abort the operation</param>
        /// <returns>Task that returns the health status text or an error message</returns>
        public static async Task<string> NavigateCondition(Seldevel.Controller.IPingServer instance, CancellationToken cancellationToken)
        {
            // Each diagnostic runs through the timed helper with its own limit (5 s here, 2.5–3 s
            // elsewhere), so one slow query cannot hold up the whole report, and every failure
            // becomes report text rather than an exception.
            try
            {
                return await Utils.ToolboxLoaderBitmapScope.NavigateCondition(() =>
                {
                    var healthStatus = instance.GetDatabaseIntegrity();
                    // Each health entry is joined with CRLF, but the first entry follows the colon
                    // directly with no line break before it.
                    return $"Agent Health Status:{string.Join("\r\n", healthStatus)}";
                }, TimeSpan.FromSeconds(5), cancellationToken);
            }
            catch (OperationCanceledException)
            {
                return "Agent health status query was cancelled";
            }
            catch (Exception ex)
            {
                return $"Error getting agent health information: {ex.Message}";
            }
        }

        /// <summary>
        /// Retrieves the licensing debug information.
        /// </summary>
        /// <param name="instance">The license service to retrieve information from</param>
        /// <param name="cancellationToken">Cancellation token to abort the operation</param>
        /// <returns>Task that returns string array containing the debug information or an error message</returns>
        public static async Task<string[]> UpdateOutline(Seldevel.Licensing.ILicenseService instance,
    CancellationToken cancellationToken)
        {
            try
            {
                return await Utils.ToolboxLoaderBitmapScope.NavigateCondition(() =>
                {
                    // The meaning of both true arguments is defined by ILicenseService, not here.
                    return instance.GetDebugInfo(true, true);
                }, TimeSpan.FromSeconds(2.5), cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // This message is about cloud connection data, but it is returned for the licence
                // debug query.
                return new string[] { "Agent cloud connection information query was cancelled" };
            }
            catch (Exception ex)
            {
                return new string[] { $"Error retrieving agent cloud connection information: {ex.Message}" };
            }
        }

        /// <summary>
        /// Collects controller diagnostic information including collector counts and running status.
        /// </summary>
        /// <param name="instance">The controller instance to retrieve diagnostics from</param>
        /// <param name="cancellationToken">The cancellation token to support operation cancellation</param>
        /// <returns>A task that returns the controller diagnostics or an error message</returns>
        public static async Task<string> AllocateSolution(Seldevel.Controller.IPingServer instance,
    CancellationToken cancellationToken)
        {
            try
            {
                return await Utils.ToolboxLoaderBitmapScope.NavigateCondition(() =>
                {
                    var collectorCount = instance.CollectorCount();
                    var runningCollectorCount = instance.RunningCollectorCount();
                    return string.Format("Controller CollectorCount: {0}  RunningCollectorCount: {1}", collectorCount, runningCollectorCount);
                }, TimeSpan.FromSeconds(2.5), cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // These texts describe cloud connection data, but they are returned for the
                // collector count query.
                return "Agent cloud connection information query was cancelled";
            }
            catch (Exception ex)
            {
                return $"Error retrieving agent cloud connection information: {ex.Message}";
            }
        }

        /// <summary>
        /// Reports the size of the package cache file below the given cache root.
        /// </summary>
        /// <param name="cacheRoot">The cache root directory</param>
        /// <param name="cancellationToken">Cancellation token to abort the operation</param>
        /// <returns>Task that returns the size information, an empty string or an error message</returns>
        public static async Task<string> RegisterPackage(string cacheRoot, CancellationToken cancellationToken)
        {
            string result = "";

            try
            {
                result = await Utils.ToolboxLoaderBitmapScope.NavigateCondition(() =>
                {
                    // The file is looked up directly under cacheRoot; if it is missing, the result
                    // is an empty string rather than a message, so callers should expect "" as a
                    // normal result.
                    string text = Path.Combine(cacheRoot, ".FAN");
                    if (!File.Exists(text))
                    {
                        return string.Empty;
                    }

                    // Assigning the captured result here has no lasting effect, because the
                    // awaited return value on the outer line overwrites it.
                    result = Utils.StubTreeBitmapScope.NavigateCondition(new FileInfo(text).Length, 2, "");
                    return $"Current Cache Package File Size {result}";
                }, TimeSpan.FromSeconds(3), cancellationToken);
            }
            catch (TimeoutException)
            {
                result = "Timeout occurred while calculating package cache size";
            }
            catch (Exception ex)
            {
                result = $"Error calculating package cache size: {ex.Message}";
            }

            return result;
        }

        /// <summary>
        /// Reports the size of the template package directory below the given cache root.
        /// </summary>
        /// <param name="cacheRoot">The cache root directory</param>
        /// <param name="cancellationToken">Cancellation token to abort the operation</param>
        /// <returns>Task that returns the size information, an empty string or an error message</returns>
        public static async Task<string> ExtractTemplate(string cacheRoot, CancellationToken cancellationToken)
        {
            string result = "";

            try
            {
                result = await Utils.ToolboxLoaderBitmapScope.NavigateCondition(() =>
                {
                    string text = Path.Combine(cacheRoot, ".TSG");
                    if (!Directory.Exists(text))
                    {
                        return string.Empty;
                    }

                    // The directory's size is worked out by the helper, which may walk the whole
                    // tree; the 3-second limit covers that work.
                    result = Utils.StubTreeBitmapScope.UpdateOutline(new DirectoryInfo(text), 2, "");
                    return $"Current Template Package File Size {result}";
                }, TimeSpan.FromSeconds(3), cancellationToken);
            }
            catch (TimeoutException)
            {
                result = "Timeout occurred while calculating Exchange package cache size";
            }
            catch (Exception ex)
            {
                result = $"Error calculating Exchange package cache size: {ex.Message}";
            }

            return result;
        }

        /// <summary>
        /// Takes a snapshot (dump) of the cloud connection state. Exceptions are caught and reported.
        /// </summary>
        /// <param name="loggerName">Full path to the settings file</param>
        /// <param name="instance">The controller instance to retrieve information from</param>
        /// <param name="cancellationToken">Cancellation token to abort the operation</param>
        /// <returns>Task that returns string array containing the connection information or error message</returns>
        public static async Task<string[]> CloneFile(string loggerName, Seldevel.Controller.IPingServer instance, CancellationToken cancellationToken)
        {
            var result = new List<string>();

            try
            {
                // Any failure reading the settings file skips all three sections, including the
                // session dump, which does not depend on the settings; the report then holds only
                // the error line.
                var settings = new Seldevel.Settings.SettingStorage(loggerName, default).GetServerSettings().CloudServerSettings;

                // Sections are appended in a fixed order: magneto, sentinel, then sessions. Each
                // one catches its own errors, so the outer catch only sees failures in reading the
                // settings.
                result.AddRange(await RegisterTextFile(settings, instance, cancellationToken));
                result.AddRange(await CleanComponent(settings, instance, cancellationToken));
                result.AddRange(await PrintAddin(instance, cancellationToken));
            }
            catch (Exception ex)
            {
                result.Add($"Error reading logger configuration file: {ex.Message}");
            }

            return result.ToArray();
        }

        /// <summary>
        /// Generates a snapshot (dump) of the cloud connect session information.
        /// </summary>
        /// <param name="instance">The controller instance to retrieve information from</param>
        /// <param name="cancellationToken">Cancellation token to abort the operation</param>
        /// <returns>Task that returns a collection of strings containing session information</returns>
        public static async Task<List<string>> PrintAddin(Seldevel.Controller.IPingServer instance,
    CancellationToken cancellationToken)
        {
            var result = new List<string>
            {
                "\r\n***********************************************************************"
            };

            try
            {
                // Unlike the other queries, this call has no timeout; the token only stops the
                // task if it is already cancelled before the task starts, not once the call is
                // running.
                var connections = await Task.Run(() => instance.GetCloudConnectSessionInfos(), cancellationToken);

                // A null array from the call makes Length throw, and that is reported through the
                // catch below.
                for (var i = 0; i < connections.Length; i++)
                {
                    var connectionInfo = connections[i];

                    // Checked once per session, so a cancellation keeps the sessions already
                    // formatted and drops the rest rather than throwing.
                    if (cancellationToken.IsCancellationRequested)
                        break;

                    // The date and time strings are joined with no separator between them, and
                    // ':g' has no effect on a string argument.
                    result.Add(string.Format("\r\n\r\n      TargetHostAddress: {0}      Status: {1}      JobID: {2}\r\n      SessionID: {3}  ({4:g} {5:g})\r\n      NextReadPosition: {6}",
                        connectionInfo.OriginalTarget,
                        connectionInfo.Status,
                        connectionInfo.SessionUniqueID,
                        connectionInfo.HubSessionID,
                        connectionInfo.LastSampleSetCollectedDateTime.ToLongDateString() + connectionInfo.LastSampleSetCollectedDateTime.ToLongTimeString(),
                        connectionInfo.LastSampleSetPersistedDateTime.ToLongDateString() + connectionInfo.LastSampleSetPersistedDateTime.ToLongTimeString(), connectionInfo.LastSampleSetDbId));
                }
            }
            catch (Exception ex)
            {
                result.Add($"Error retrieving cloud connection session info: {ex.Message}");
            }

            return result;
        }

        /// <summary>
        /// Generates a snapshot (dump) of the "magneto" cloud connection information and its sentinels.
        /// </summary>
        /// <param name="settings">The cloud server settings to evaluate</param>
        /// <param name="instance">The controller instance to retrieve information from</param>
        /// <param name="cancellationToken">Cancellation token to abort the operation</param>
        /// <returns>Task that returns a collection of strings containing connection information</returns>
        public static async Task<List<string>> RegisterTextFile(Seldevel.Settings.Server.CloudServerSettings settings, Seldevel.Controller.IPingServer instance,
    CancellationToken cancellationToken)
        {
            List<string> result = new List<string>();

            try
            {
                // The sentinels are fetched and awaited before the timed section, so this call is
                // not bound by the 3-second limit and a failure here skips the magneto status
                // entirely.
                var sentinels = await instance.GetSentinels();
                var sentinelList = sentinels.ToList();

                // The list built in the lambda is the same instance as result, so if the timed
                // call throws after items were added, the catch below appends to those partial
                // lines instead of replacing them.
                result = await Utils.ToolboxLoaderBitmapScope.NavigateCondition(() =>
                {
                    result.Add(string.Format("\r\nMagneto Client Enabled: {0}", settings.IsMagnetoClient));
                    if (settings.IsMagnetoClient)
                    {
                        // Blocks inside the timed delegate, because that delegate is synchronous;
                        // the 3-second limit then also covers this call.
                        var status = instance.GetMagnetoConnectionInfo().GetAwaiter().GetResult();
                        result.Add($"\r\nOpen Connections: {status.OpenMagnetoSessions}");
                        result.Add($"{Environment.NewLine}Connection State: {status.ConnectionState}");
                        result.Add($"{Environment.NewLine}Last Connection Error: {status.LastConnectionErrorMessage}");

                        // ForEach on an empty list adds nothing, so an empty sentinel list gives
                        // the same output with or without this check.
                        if (sentinelList.Any())
                        {
                            // Sentinel lines are only listed when the magneto client is enabled,
                            // even if sentinels exist.
                            sentinelList.ForEach(sentinel => result.Add(sentinel.GetDebugInfoString()));
                        }
                    }
                    return result;
                }, TimeSpan.FromSeconds(3), cancellationToken);
            }
            catch (Exception ex)
            {
                result.Add($"Error retrieving magneto connection info: {ex.Message}");
            }

            return result;
        }

        /// <summary>
        /// Generates a snapshot (dump) of the sentinel client connection information.
        /// </summary>
        /// <param name="settings">The cloud server settings to evaluate</param>
        /// <param name="instance">The controller instance to retrieve information from</param>
        /// <param name="cancellationToken">Cancellation token to abort the operation</param>
        /// <returns>Task that returns a collection of strings containing connection information</returns>
        public static async Task<List<string>> CleanComponent(Seldevel.Settings.Server.CloudServerSettings settings, Seldevel.Controller.IPingServer instance,
    CancellationToken cancellationToken)
        {
            var messages = new List<string>();

            try
            {
                return await Utils.ToolboxLoaderBitmapScope.NavigateCondition(() =>
                {
                    // The label says maintenance mode, but the value shown is IsSentinelClient;
                    // keep the two in step if either one changes.
                    messages.Add($"\r\nMaintenance Mode Enabled: {settings.IsSentinelClient}");

                    if (settings.IsSentinelClient)
                    {
                        if (!string.IsNullOrEmpty(settings.AgentName))
                        {
                            messages.Add($"\r\nLocal Agent Name: {settings.AgentName}");
                        }

                        if (!string.IsNullOrEmpty(settings.AgentLinkID))
                        {
                            messages.Add($"\r\nLocal Agent Link ID: {settings.AgentLinkID}");
                        }

                        // As in the magneto section, this blocks on the async call so the timeout
                        // covers it.
                        var status = instance.GetSentinelConnectionInfo().GetAwaiter().GetResult();
                        messages.Add($"\r\nOpen Connections: {status.OpenSentinelSessions}");
                        messages.Add($"\r\nConnection State: {status.ConnectionState}");
                        messages.Add($"\r\nLast Connection Error: {status.LastConnectionErrorMessage}");
                    }

                    return messages;
                }, TimeSpan.FromSeconds(3), cancellationToken);
            }
            catch (Exception ex)
            {
                // Lines added before a failure are kept, and the error line is appended after
                // them.
                messages.Add($"Error retrieving gateway connection info: {ex.Message}");
                return messages;
            }
        }

        /// <summary>
        /// Lists the sizes of the diagnostic archive files found in each of the given locations.
        /// </summary>
        /// <param name="values">The locations to inspect, with their descriptions</param>
        /// <param name="cancellationToken">Cancellation token to abort the operation</param>
        /// <returns>Task that returns the collected file size information</returns>
        public static async Task<string> CloseDialog(IEnumerable<RegistrySettings> values, CancellationToken cancellationToken)
        {
            var messages = new List<string>();
            // The empty first entry makes the loop probe setting.Path itself as a file, so Path
            // serves both as a file name and as a prefix that the archive names are appended to
            // directly, with no separator added.
            var files = new string[]
            {
                "",
                "sysdiag-only-previous.cab",
                "sysdiag-combined-previous.cab"
            };

            foreach (var setting in values)
            {
                try
                {
                    var result = await Utils.ToolboxLoaderBitmapScope.NavigateCondition(() =>
                    {
                        string fullPath = setting.Path;
                        string displayName = setting.Description + ":\r\n";
                        bool hasFiles = false;
                        var fileInfo = new List<string>();
                        foreach (string file in files)
                        {
                            try
                            {
                                string text = fullPath + file;
                                if (File.Exists(text))
                                {
                                    fileInfo.Add(Utils.StubTreeBitmapScope.NavigateCondition(new FileInfo(text).Length, 1, "") + file);
                                    hasFiles = true;
                                }
                            }
                            catch
                            {
                            }
                        }

                        if (!hasFiles)
                        {
                            // A location with none of the files yields null, which keeps it out of
                            // the report entirely rather than leaving a heading with nothing under
                            // it.
                            return null;
                        }

                        return displayName + string.Join("\r\n", fileInfo);
                    }, TimeSpan.FromSeconds(2.5), cancellationToken);
                    if (result != null)
                    {
                        messages.Add(result);
                    }
                }
                catch (OperationCanceledException)
                {
                    messages.Add($"\r\n\r\n{setting.Description} Operation Canceled");
                }
                catch (Exception ex)
                {
                    messages.Add($"\r\n\r\n{setting.Description} message: {ex.Message}");
                }

                // Checked after the per-setting catch blocks so that a cancellation is first
                // recorded as an "Operation Canceled" line for the current location, then stops
                // the loop instead of probing the remaining locations.
                cancellationToken.ThrowIfCancellationRequested();
            }

            // Blocks are joined by a blank line; the canceled and error entries also start with
            // their own line breaks, so those are set further apart.
            return string.Join("\r\n\r\n", messages);
        }
    }
}
