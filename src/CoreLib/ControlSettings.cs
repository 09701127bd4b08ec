/*
 * Holds one internal static SQLite data reader, shared within this assembly.
 */
using Microsoft.Data.Sqlite;

namespace CoreLib
{
    internal sealed class ControlSettings
    {
        internal static SqliteDataReader captionInstance;
    }
}
