/*
 * Holds one internal static SQLite transaction, shared within this assembly.
 */
using Microsoft.Data.Sqlite;

namespace CoreLib
{
    internal sealed class ClientInfo
    {
        internal static SqliteTransaction captionInstance;
    }
}
