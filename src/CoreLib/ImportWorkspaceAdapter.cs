using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.ViewModel;

namespace CoreLib
{
    public static class ImportWorkspaceAdapter
    {
        #region UI stuff

        public static Task<PackageResolver> DetermineImportType(IPingServer server,
            string filepath, bool isFastLoad, Action<Exception> errorAction)
        {
            // The extension decides the path: one kind goes to the XML importer, anything else is
            // opened as a zip package.
            if (ConditionDictionary.NavigateCondition(Path.GetExtension(filepath),
                StubToken.NavigateCondition(4690)))
            {
                return ImportLegacyWorkspace(server, filepath, isFastLoad, errorAction);
            }
            else
                return GetWorkspaceResolver(server, filepath, isFastLoad, errorAction);
        }


        static async Task<PackageResolver> GetWorkspaceResolver(
            IPingServer server, string filepath, bool isFast, Action<Exception> errorAction)
        {
            ZipFile stream = new ZipFile(filepath);
            string text = TextFileSerializer.UpdateOutline(stream, StubToken.NavigateCondition(99152));
            var workspace = WorkspaceState.FromJson(text);

            // The new squad is created before any session loads, so a package whose sessions all
            // fail still leaves the squad in place.
            var squad = await server.StartNewSquad(workspace.SquadDescription);
            
            var collectorFiles = TextFileSerializer.RegisterPackage(stream)
                .Where(e => ConditionDictionary.NavigateCondition(Path.GetExtension(e.Name),
                StubToken.NavigateCondition(92514))).ToList();
            
            // Count is the number of session entries in the package, which drives the "file i of
            // n" status text.
            var importOperation = new SolutionSite { Count = collectorFiles.Count };
            var tokenSource = importOperation.CancelToken;
            
            var collectorsToGraph = new List<ICollector>();

            async Task<PartitionDictionary> ImportTaskFunc()
            {
                try
                {
                    for (int i = 0; i < collectorFiles.Count; ++i)
                    {
                        tokenSource.Token.ThrowIfCancellationRequested();

                        try
                        {
                            var file = collectorFiles[i];
                            var filename = Path.GetFileNameWithoutExtension(file.Name);
                            var uid = OutlineService.NavigateCondition(Guid.NewGuid());
                            var data = TextFileSerializer.NavigateCondition(stream, file);
                            var progressInfo = server.CreateProgressInfo();
                            try
                            {
                                progressInfo.ProgressChanged += (e) =>
                                {
                                    string status = ProjectInfo.captionInstance;
                                    if (e.StatusMessage != null)
                                        status = string.Format(StubToken.NavigateCondition(99181), (i + 1), collectorFiles.Count, e.StatusMessage);
                                    importOperation.ExtractTemplate(new ProgressChangedEventArgs
                                    {
                                        ProgressPercent = e.ProgressPercent,
                                        StatusMessage = status
                                    });
                                };
                                // Cancelling the import also cancels the in-flight loader for this
                                // file, so a long LoadPP2 call doesn't have to finish before the
                                // loop sees the token.
                                tokenSource.Token.Register(progressInfo.Cancel);

                                var collectorID = await Task.Run(() =>
                                    server.LoadPP2(data, progressInfo.LoaderID, -1, isFast, uid, null, true));

                                var collector = server.GetCollectorByID(collectorID);

                                collector?.SetPersistenceMode(SessionPersistenceMode.PersistLocally);

                                if (collector != null)
                                    collectorsToGraph.Add(collector);

                                // Replace any occurrence of this ID in the session JSON with the new ID
                                text = text.Replace(filename, collector != null ? collector.SessionID : ProjectInfo.captionInstance);

                                // Progress across the whole import: after file 2 of 4 it reports
                                // (2 / 4) * 100 = 50.
                                importOperation.ExtractTemplate(new ProgressChangedEventArgs
                                {
                                    ProgressPercent = (i + 1f) / collectorFiles.Count * 100f
                                });
                            }
                            catch (Exception ex)
                            {
                                errorAction(ex);
                            }
                        }
                        catch (OperationCanceledException) { }
                        catch (Exception ex)
                        {
                            errorAction(ex);
                        }

                    }

                    // Begin cache-ahead.
                    foreach (var collector in collectorsToGraph)
                    {
                        Utils.SolutionEditorBitmapScope.UpdateOutline(Task.Run(() => collector.ProcessSampleSetAggregation(TemplateOptions.captionInstance), tokenSource.Token), errorAction);
                    }

                    tokenSource.Token.ThrowIfCancellationRequested();
                    
                    // The JSON is parsed again here, after every remap, so the returned state
                    // carries the new session IDs rather than the ones read at the start.
                    var ws = WorkspaceState.FromJson(text);

                    ws.SquadGuid = squad.Guid.ToString();
                    ws.SquadDescription = squad.Description;

                    return new PartitionDictionary { NewSquad = squad, WorkspaceState = ws };
                }
                finally
                {
                    // The zip stays open until the lazy task ends, because every session file is
                    // read from it inside the loop; it is closed whether the import succeeds,
                    // fails or is cancelled.
                    stream.Close();
                }
            }

            return new PackageResolver
            {
                ImportOperation = importOperation,
                
                ImportTask = new Lazy<Task<PartitionDictionary>>(ImportTaskFunc)
            };
        }


        static async Task<PackageResolver> ImportLegacyWorkspace(IPingServer server,
            string filepath, bool isFastLoad, Action<Exception> errorAction)
        {
            string xml = Utils.FormContextBitmapScope.NavigateCondition(filepath);
            var squad = await server.StartNewSquad(Path.GetFileNameWithoutExtension(filepath));
            var ws = LegacyWorkspaceState.FromXml(xml);
            var importOperation = new AssistantLayout(
                Path.Combine(Path.GetDirectoryName(filepath), Path.GetFileNameWithoutExtension(filepath)),
                ws, server, isFastLoad);

            var importImage = new Lazy<Task<PartitionDictionary>>(async () =>
            {
                // If the legacy import throws, the error goes to errorAction and this default
                // result is returned instead of a faulted task.
                PartitionDictionary settingsResult = PageStack.captionInstance;
                try
                {
                    var legacyResult = await importOperation.ImportTask.Value;
                    var workspace = new WorkspaceState
                    {
                        SquadGuid = squad.Guid.ToString(),
                        SquadDescription = squad.Description
                    };
                    settingsResult = new PartitionDictionary
                    {
                        NewSquad = squad,
                        WorkspaceState = workspace,
                        LegacyWorkspaceResult = legacyResult
                    };
                }
                catch (Exception e)
                {
                    errorAction?.Invoke(e);
                }

                return settingsResult;
            });

            return new PackageResolver { ImportOperation = importOperation, ImportTask = importImage };
        }

        #endregion
    }
}
