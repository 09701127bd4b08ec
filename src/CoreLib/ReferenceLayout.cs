/*
 * Extension methods on SqliteConnection each run one command, with text from
 * StubToken.NavigateCondition, and return its scalar result as a number.
 */
using System;
using Microsoft.Data.Sqlite;

namespace CoreLib
{
    public static class ReferenceLayout
    {
        private const string lastInsertRowIdFunction = "last_insert_rowid()";
        private const string lastInsertRowIdQuery = "SELECT last_insert_rowid()";
        public static int NavigateCondition(this SqliteConnection connection) {
            using (SqliteCommand command = connection.CreateCommand()) {
                command.CommandText = StubToken.NavigateCondition(53002);
                // Convert.ToInt32 throws OverflowException when the scalar exceeds the int range,
                // so large values fail here.
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }
        public static long UpdateOutline(this SqliteConnection connection) {
            using (SqliteCommand command = connection.CreateCommand()) {
                command.CommandText = StubToken.NavigateCondition(53002);
                // Runs the same command as the int version but converts to long, so larger values
                // avoid overflow.
                return Convert.ToInt64(command.ExecuteScalar());
            }
        }
    }

}
