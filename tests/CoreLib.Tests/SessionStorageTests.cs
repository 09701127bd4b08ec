using System;
using System.Collections.Generic;
using System.IO;
using CoreLib;
using Microsoft.Data.Sqlite;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Persistence.Sqlite;
using SQLitePCL;
using Xunit;

namespace CoreLib.Tests
{
    [Collection("PingServer")]
    public class SessionStorageTests : IDisposable
    {
        private readonly string dataFolder = Path.Combine(Path.GetTempPath(), "i8-storage-" + Guid.NewGuid().ToString("N"));
        private readonly List<Exception> errors = new List<Exception>();

        public void Dispose()
        {
            SqliteConnection.ClearAllPools();
            if (Directory.Exists(dataFolder))
            {
                Directory.Delete(dataFolder, true);
            }
        }

        private NodeEditor Open()
        {
            return NodeEditor.PrintMemory<SQLite3Provider_e_sqlite3>(() => (int)TreeNodeSettings.XmlFileScope.childUserData, dataFolder, false, null, errors.Add);
        }

        [Fact]
        public void SessionFileIsCreatedInItsPeriodFolderAndHiddenSqlWritesAreReported()
        {
            using (NodeEditor editor = Open())
            {
                Assert.True(File.Exists(Path.Combine(dataFolder, NodeEditor.variableHeader)));

                MethodManager session = (MethodManager)editor.AllocateSolution("session-1", "host.example");
                string periodFolder = NodeEditor.EnablePage(DateTime.UtcNow, TreeNodeSettings.XmlFileScope.childUserData, out string label, false);
                Assert.True(File.Exists(session.captionInstance.PrintAddin));
                Assert.Equal(periodFolder, Path.GetDirectoryName(session.captionInstance.PrintAddin));

                errors.Clear();
                // The worker writes a host into the file that covers the time stamp; the insert's
                // SQL is hidden, so the statement fails and the error reaches the handler.
                long now = Utils.SolutionManagerBitmapScope.ExtractTemplate(DateTime.UtcNow);
                editor.SelectGroup(id => tree =>
                {
                    HostInsert insert = tree.ToggleStore<HostInsert>();
                    insert.DescriptionParam.Value = "host.example";
                    insert.IncreaseTextFile();
                }, "session-1", now);
                DateTime until = DateTime.UtcNow.AddSeconds(10);
                while (errors.Count == 0 && DateTime.UtcNow < until)
                {
                    System.Threading.Thread.Sleep(50);
                }
                Assert.Contains(errors, e => e is SqliteException);
                Assert.Same(session.captionInstance, session.UncheckQueue("session-1", now));
            }
        }

        [Fact]
        public void PeriodRangeOfFiveMinuteScopeEndsOneMillisecondBeforeNextPeriod()
        {
            DateTimeRange range = NodeEditor.SearchPane(new DateTime(2026, 3, 4, 14, 37, 12), TreeNodeSettings.XmlFileScope.syncObjectList);
            Assert.Equal(new DateTime(2026, 3, 4, 14, 35, 0), range.Start);
            Assert.Equal(new DateTime(2026, 3, 4, 14, 39, 59, 999), range.End);
        }

        [Fact]
        public void TreeWhoseFileIsGoneRefusesStatements()
        {
            using (NodeEditor editor = Open())
            {
                MethodManager session = (MethodManager)editor.AllocateSolution("session-2", "host.example");
                AssemblyTree tree = session.captionInstance;
                using (AssemblyTree.BitmapStream stream = tree.CleanComponent())
                {
                    stream.CloneFile(true);
                }
                SqliteConnection.ClearAllPools();
                File.Delete(tree.PrintAddin);
                Assert.False(tree.FindNode(DateTime.UtcNow));
                Assert.Throws<Exception>(() => tree.ToggleStore<HostInsert>());
            }
        }

        [Fact]
        public void LegacyFileThatCannotBeUpgradedIsReportedAndStorageStillOpens()
        {
            Directory.CreateDirectory(dataFolder);
            File.WriteAllBytes(Path.Combine(dataFolder, StubToken.NavigateCondition(19100)), new byte[0]);
            using (NodeEditor editor = Open())
            {
                Assert.Null(editor.LegacyStorage);
                Assert.Contains(errors, e => e is SqliteException && e.StackTrace.Contains(nameof(DriveDesigner)));
            }
        }

        [Fact]
        public void SessionNotPersistedLocallyStoresNothingUntilForced()
        {
            using (NodeEditor editor = Open())
            {
                MethodManager session = (MethodManager)editor.AllocateSolution("session-3", "host.example");
                List<SessionPersistenceMode> modes = new List<SessionPersistenceMode>();
                session.NavigateCondition += e => modes.Add(e.NewMode);
                session.ExtractTemplate(SessionPersistenceMode.OnlyForcePersisted);
                Assert.True(session.QuoteTemplate);
                Assert.False(session.CloneFile(new OptionsTable(), new Hosts(), false));
                Assert.True(session.CloneFile(new OptionsTable(), new Hosts()));
                Assert.False(session.QuoteTemplate);
                Assert.Equal(new[] { SessionPersistenceMode.OnlyForcePersisted, SessionPersistenceMode.PersistLocally }, modes);
            }
        }
    }
}
