namespace CoreLib
{
    internal sealed class SymbolSettings
    {
        internal static Microsoft.Data.Sqlite.SqliteCommand captionInstance;
    }
}
