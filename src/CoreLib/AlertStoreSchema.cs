namespace CoreLib
{
    /// <summary>
    /// The six tables of the alert store, with the columns BuilderManager writes and reads.
    /// Applied when the store is opened; tables that already exist are left as they are.
    /// </summary>
    internal static class AlertStoreSchema
    {
        internal const string Sql = @"
CREATE TABLE IF NOT EXISTS Alert (
    ID INTEGER PRIMARY KEY,
    Name TEXT NOT NULL,
    ConditionID INTEGER NOT NULL,
    ActionIDs TEXT NOT NULL
);
CREATE TABLE IF NOT EXISTS AlertActionConfig (
    ID INTEGER PRIMARY KEY,
    Name TEXT NOT NULL,
    ConfigData TEXT NOT NULL,
    ActionType TEXT NOT NULL,
    StateTrigger INTEGER NOT NULL
);
CREATE TABLE IF NOT EXISTS AlertConditionConfig (
    ID INTEGER PRIMARY KEY,
    Name TEXT NOT NULL,
    ConfigData TEXT NOT NULL,
    ConditionType TEXT NOT NULL
);
CREATE TABLE IF NOT EXISTS HostMaskAlertBinding (
    ID INTEGER PRIMARY KEY,
    AlertID INTEGER NOT NULL,
    IPMask TEXT NOT NULL
);
CREATE TABLE IF NOT EXISTS SessionHostAlertBinding (
    ID INTEGER PRIMARY KEY,
    AlertID INTEGER NOT NULL,
    SessionID TEXT NOT NULL,
    HostID INTEGER NOT NULL
);
CREATE TABLE IF NOT EXISTS AlertLogEntry (
    ID INTEGER PRIMARY KEY,
    AlertID INTEGER NOT NULL,
    AlertActionID INTEGER NOT NULL,
    AlertActionType TEXT NOT NULL,
    AlertConditionID INTEGER NOT NULL,
    SessionID TEXT NOT NULL,
    HostID INTEGER NOT NULL,
    Timestamp INTEGER NOT NULL,
    ConditionState INTEGER NOT NULL,
    ActionDesc TEXT NOT NULL
);";
    }
}
