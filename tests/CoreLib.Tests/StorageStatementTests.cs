using System;
using CoreLib;
using Microsoft.Data.Sqlite;
using Xunit;

namespace CoreLib.Tests
{
    public class StorageStatementTests
    {
        [Fact]
        public void OptimizedStatementRunsItsAlternateHiddenText()
        {
            using (SqliteConnection connection = new SqliteConnection("Data Source=:memory:"))
            {
                connection.Open();
                RegistryStream plain = new RegistryStream();
                plain.RegisterPackage(connection);
                RegistryStream optimized = new RegistryStream();
                optimized.RegisterPackage(connection, true);

                // The session SQL is a hidden string, so both fail; the error names the text run.
                Assert.Contains(StubToken.NavigateCondition(28893), Assert.Throws<SqliteException>(() => plain.CloneFile()).Message);
                Assert.Contains(StubToken.NavigateCondition(28639), Assert.Throws<SqliteException>(() => optimized.CloneFile()).Message);
            }
        }

        [Fact]
        public void ClosingTheConnectionDropsTheStatementsCommand()
        {
            SqliteConnection connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            ControlDictionary statement = new ControlDictionary();
            statement.RegisterPackage(connection);
            connection.Close();
            Assert.Throws<NullReferenceException>(() => statement.ExtractTemplate());
        }
    }
}
