/*
 * Holds one internal static SQLite connection, shared by code in this assembly.
 */
using Microsoft.Data.Sqlite;

namespace CoreLib
{
    internal sealed class BuilderQueue
    {
        internal static SqliteConnection captionInstance;
    }
}
