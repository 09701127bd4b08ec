/*
 * Persists alert definitions in a SQLite store reached through the db field. The store holds alert
 * rows, their condition and action configurations, host-mask and session/host bindings, and an
 * execution log. Writes run inside db.HideSymbol, which hands a callback a SqliteConnection, and
 * reads run inside db.SelectGroup, which returns the callback's result. Every save method uses one
 * scheme: an object with ID 0 is inserted and then receives its new ID, while any other ID is
 * written with REPLACE INTO. Most saves come in pairs, one opening its own callback and one taking
 * a connection so that several saves can share it, as the bundle save does for a condition, its
 * actions and then the alert that refers to them.
 */
using Seldevel.Alerts;
using Utils;
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Data.Sqlite;

namespace CoreLib
{
    /// <summary>
    /// Provides database access methods for alert management.
    /// </summary>
    public class BuilderManager : ReferenceEditor
    {
        /// <summary>
        /// Source of connections: every public method hands its SQL work to this object as a
        /// callback instead of opening a connection itself.
        /// </summary>
        private AssemblyTree db;
        private Action<Exception> onError;

        /// <summary>
        /// Initializes a new instance of the <see cref="BuilderManager"/> class.
        /// </summary>
        /// <param name="db">A database context.</param>
        public BuilderManager(AssemblyTree db, Action<Exception> onError)
        {
            this.db = db;
            this.onError = onError;
            // The alert tables are created on first open, so a new store file is ready for use.
            db.HideSymbol(connection =>
            {
                using (SqliteCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandText = AlertStoreSchema.Sql;
                    cmd.ExecuteNonQuery();
                }
            });
        }

        /// <summary>
        /// Saves alert configuration including condition configuration and action configuration.
        /// </summary>
        /// <param name="alertComponentConfig">Alert configuration.</param>
        public void NavigateCondition(AlertComponentConfigBundle alertComponentConfig)
        {
            // Every step below runs inside one callback and calls the overloads that take a
            // connection, so the condition, the actions and the alert are all written through the
            // same connection.
            db.HideSymbol(connection =>
            {
                // The condition is saved first so that a new condition already carries its
                // generated ID when the alert row is built from it.
                this.ExtractTemplate(alertComponentConfig.ConditionConfig, connection);
                // Actions are saved in list order, and each new one receives its ID as it is
                // inserted, which the Select further down depends on.
                foreach (var actionConfig in alertComponentConfig.ActionConfigs)
                    this.CloneFile(actionConfig, connection);
                // Copying the IDs only after the saves links the alert to rows that now exist. For
                // example, a new condition given ID 12 and actions given 4 and 5 leave ConditionID
                // 12 and ActionIDs [4, 5]; any earlier ActionIDs list is replaced, not merged.
                alertComponentConfig.AlertConfig.ConditionID = alertComponentConfig.ConditionConfig.ID;
                alertComponentConfig.AlertConfig.ActionIDs = alertComponentConfig.ActionConfigs.Select(a => a.ID).ToList();
                // The alert is saved last because its ConditionID and ActionIDs are only correct
                // after the steps above; if its own ID is 0 it is inserted and given a new ID
                // here.
                this.RegisterPackage(alertComponentConfig.AlertConfig, connection);
            });
        }

		/// <summary>
		/// Saves hostmask for alert.
		/// </summary>
		/// <param name="hostMaskAlertBinding">Hostmask information.</param>
		public void UpdateOutline(HostMaskAlertBinding hostMaskAlertBinding)
            => db.HideSymbol(connection =>
            {
                // Opens a fresh db callback for this single write; call the overload with a
                // connection directly when several writes must share one connection.
                this.UpdateOutline(hostMaskAlertBinding, connection);
            });

        /// <summary>
        /// Saves hostmask for alert to a specified database.
        /// </summary>
        /// <param name="hostMaskAlertBinding">Hostmask information.</param>
        public void UpdateOutline(HostMaskAlertBinding hostMaskAlertBinding, SqliteConnection connection)
        {
            using (SqliteCommand cmd = connection.CreateCommand())
            {
                // ID 0 marks a binding that is not stored yet, so the insert leaves the ID column
                // out and the database assigns it.
                if(hostMaskAlertBinding.ID == 0)
                    cmd.CommandText = @"
INSERT INTO
    HostMaskAlertBinding (
        AlertID,
        IPMask
    ) VALUES (
        $AlertID,
        $IPMask
    );";
                else
                {
                    // Any other ID is written with SQLite REPLACE INTO, which overwrites the row
                    // holding that ID or creates a row with that ID if none exists. The whole row
                    // is replaced, so every column has to be bound.
                    cmd.CommandText = @"
REPLACE INTO
    HostMaskAlertBinding (
        ID,
        AlertID,
        IPMask
    ) VALUES (
        $ID,
        $AlertID,
        $IPMask
    );";
                    cmd.Parameters.AddWithValue("$ID", hostMaskAlertBinding.ID);
                }

                SqliteParameter alertIDParam = cmd.Parameters.AddWithValue("$AlertID", hostMaskAlertBinding.AlertID);
                // The mask is stored as its ToString text, and the reader rebuilds it from this
                // text with BuilderSiteBitmapScope.RegisterTextFile, so the text form and that
                // parser have to stay in step.
                SqliteParameter ipmaskIDParam = cmd.Parameters.AddWithValue("$IPMask", hostMaskAlertBinding.IPMask.ToString());
                int rowsAffectedSaveResult = cmd.ExecuteNonQuery();

                cmd.Parameters.Clear();

                // Only a freshly inserted binding has its ID written back, read through
                // ReferenceLayout.NavigateCondition on the same connection the insert used; after
                // a REPLACE the caller's ID is kept.
                if (hostMaskAlertBinding.ID == 0)
                    hostMaskAlertBinding.ID = ReferenceLayout.NavigateCondition(connection);
            }
        }

        /// <summary>
        /// Saves hostmask for alert.
        /// </summary>
        /// <param name="sessionHostAlertBinding">Session hostmask information.</param>
        public void AllocateSolution(SessionHostAlertBinding sessionHostAlertBinding)
         => db.HideSymbol(connection =>
         {
             // Same wrapper shape as the host-mask save: one callback and one write.
             this.AllocateSolution(sessionHostAlertBinding, connection);
         });

        /// <summary>
        /// Saves hostmask for alert to a specified database.
        /// </summary>
        /// <param name="sessionHostAlertBinding">Session hostmask information.</param>
        public void AllocateSolution(SessionHostAlertBinding sessionHostAlertBinding, SqliteConnection connection)
        {
            using (SqliteCommand cmd = connection.CreateCommand())
            {
                // Same insert-or-replace scheme as the host-mask binding: ID 0 inserts without an
                // ID, anything else replaces the row with that ID.
                if (sessionHostAlertBinding.ID == 0)
                    cmd.CommandText = @"
INSERT INTO
    SessionHostAlertBinding (
        AlertID,
        SessionID,
        HostID
    ) VALUES (
        $AlertID,
        $SessionID,
        $HostID
    );";
                else
                {
                    cmd.CommandText = @"
REPLACE INTO
    SessionHostAlertBinding (
        ID,
        AlertID,
        SessionID,
        HostID
    ) VALUES (
        $ID,
        $AlertID,
        $SessionID,
        $HostID
    );";
                    cmd.Parameters.AddWithValue("$ID", sessionHostAlertBinding.ID);
                }

                SqliteParameter alertIDParam = cmd.Parameters.AddWithValue("$AlertID", sessionHostAlertBinding.AlertID);
                // SessionID is bound as text and HostID as an integer, matching the GetString and
                // GetInt32 calls that read them back.
                SqliteParameter SessionIDParam = cmd.Parameters.AddWithValue("$SessionID", sessionHostAlertBinding.SessionID);
                SqliteParameter HostIDParam = cmd.Parameters.AddWithValue("$HostID", sessionHostAlertBinding.HostID);
                int rowsAffectedSaveResult = cmd.ExecuteNonQuery();

                cmd.Parameters.Clear();

                // A new session/host binding learns its generated ID here; the object passed in is
                // modified, not copied.
                if (sessionHostAlertBinding.ID == 0)
                    sessionHostAlertBinding.ID = ReferenceLayout.NavigateCondition(connection);
            }
        }

        /// <summary>
        /// Save AlertConfig data for Alert.
        /// </summary>
        /// <param name="AlertConfig">Source of data.</param>
        public void RegisterPackage(AlertConfig AlertConfig)
            => db.HideSymbol(connection =>
            {
                this.RegisterPackage(AlertConfig, connection);
            });

        /// <summary>
        /// Save AlertConfig data for Alert given a specified connection.
        /// </summary>
        /// <param name="AlertConfig">Source of data.</param>
        /// <param name="connection">An open database connection.</param>
        public void RegisterPackage(AlertConfig AlertConfig, SqliteConnection connection)
        {
            using (SqliteCommand cmd = connection.CreateCommand())
            {
                // An alert with ID 0 is inserted and gets its ID afterwards; a non-zero ID
                // overwrites or creates that exact row.
                if (AlertConfig.ID == 0)
                    cmd.CommandText =
@"INSERT INTO
        Alert (
            Name,
            ConditionID,
            ActionIDs
        ) VALUES (
            $Name,
            $ConditionID,
            $ActionIDs
        );";
                else
                {
                    cmd.CommandText =
@"REPLACE INTO
        Alert (
            ID,
            Name,
            ConditionID,
            ActionIDs
        ) VALUES (
            $ID,
            $Name,
            $ConditionID,
            $ActionIDs
        );";
                    cmd.Parameters.AddWithValue("$ID", AlertConfig.ID);
                }

                SqliteParameter NameParam = cmd.Parameters.AddWithValue("$Name", AlertConfig.Name);
                cmd.Parameters.AddWithValue("$ConditionID", AlertConfig.ConditionID);
                // ActionIDs is kept in one comma-separated text column: [4, 5] becomes "4,5" and
                // an empty list becomes an empty string. The alert reader splits this text back
                // into integers.
                cmd.Parameters.AddWithValue("$ActionIDs", String.Join(",", AlertConfig.ActionIDs));

                int rowsAffected = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();

                // The new alert ID is written into the object the caller holds, so a bundle save
                // leaves the caller's AlertConfig with its stored ID.
                if (AlertConfig.ID == 0)
                    AlertConfig.ID = ReferenceLayout.NavigateCondition(connection);
            }
        }

        /// <summary>
        /// Save an instance of AlertActionConfig.
        /// </summary>
        /// <param name="actionConfig">Source of data.</param>
        public void CloneFile(AlertActionConfig actionConfig)
            => db.HideSymbol(connection =>
            {
                this.CloneFile(actionConfig, connection);
            });

        /// <summary>
        /// Save an instance of AlertActionConfig given a specified connection.
        /// </summary>
        /// <param name="actionConfig">Source of data.</param>
        /// <param name="connection">An open database connection.</param>
        public void CloneFile(AlertActionConfig actionConfig, SqliteConnection connection)
        {
            using (SqliteCommand cmd = connection.CreateCommand())
            {
                // Insert-or-replace on the ID, as in the other saves; StateTrigger and ConfigData
                // are bound for both forms below.
                if (actionConfig.ID == 0)
                    cmd.CommandText =
@"INSERT INTO
        AlertActionConfig (
            Name,
            ConfigData,
            ActionType,
            StateTrigger
        ) VALUES (
            $Name,
            $ConfigData,
            $ActionType,
            $StateTrigger
        );";
                else
                {
                    cmd.CommandText =
@"REPLACE INTO
        AlertActionConfig (
            ID,
            Name,
            ConfigData,
            ActionType,
            StateTrigger
        ) VALUES (
            $ID,
            $Name,
            $ConfigData,
            $ActionType,
            $StateTrigger
        );";
                    cmd.Parameters.AddWithValue("$ID", actionConfig.ID);
                }

                SqliteParameter NameParam = cmd.Parameters.AddWithValue("$Name", actionConfig.Name);
                // ConfigData is written as JSON text, and the action reader parses it back with
                // JObject.Parse, so this column must hold JSON text that parser accepts.
                SqliteParameter ConfigDataParam = cmd.Parameters.AddWithValue("$ConfigData", actionConfig.ConfigData.ToString());
                SqliteParameter ActionTypeParam = cmd.Parameters.AddWithValue("$ActionType", actionConfig.ActionType);
                // Only the trigger's Value is stored. The reader reads this column as a 16-bit
                // integer and maps it back with
                // Enumeration.FromValueOrFirst<ConditionStateTrigger>.
                SqliteParameter StateTriggerParam = cmd.Parameters.AddWithValue("$StateTrigger", actionConfig.StateTrigger.Value);

                int rowsAffected = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();

                // Only inserted actions get their ID written back, which the bundle save relies on
                // when it collects the action IDs.
                if (actionConfig.ID == 0)
                    actionConfig.ID = ReferenceLayout.NavigateCondition(connection);
            }
        }

        /// <summary>
        /// Save an instance of AlertConditionConfig.
        /// </summary>
        /// <param name="conditionConfig">Source of data.</param>
        public void ExtractTemplate(AlertConditionConfig conditionConfig)
            => db.HideSymbol(conn => this.ExtractTemplate(conditionConfig, conn));

        /// <summary>
        /// Save an instance of AlertConditionConfig given a specified connection.
        /// </summary>
        /// <param name="conditionConfig">Source of data.</param>
        /// <param name="connection">An open database connection.</param>
        public void ExtractTemplate(AlertConditionConfig conditionConfig, SqliteConnection connection)
        {
            using (SqliteCommand cmd = connection.CreateCommand())
            {
                // ID 0 inserts a new condition row; any other ID replaces or creates the row with
                // that ID.
                if (conditionConfig.ID == 0)
                    cmd.CommandText =
@"INSERT INTO
        AlertConditionConfig (
            Name,
            ConfigData,
            ConditionType
        ) VALUES (
            $Name,
            $ConfigData,
            $ConditionType
        );";
                else
                {
                    cmd.CommandText =
@"REPLACE INTO
        AlertConditionConfig (
            ID,
            Name,
            ConfigData,
            ConditionType
        ) VALUES (
            $ID,
            $Name,
            $ConfigData,
            $ConditionType
        );";
                    cmd.Parameters.AddWithValue("$ID", conditionConfig.ID);
                }

                SqliteParameter NameParam = cmd.Parameters.AddWithValue("$Name", conditionConfig.Name);
                // Stored as JSON text and parsed back with JObject.Parse by the condition reader.
                SqliteParameter ConfigDataParam = cmd.Parameters.AddWithValue("$ConfigData", conditionConfig.ConfigData.ToString());
                SqliteParameter ConditionTypeParam = cmd.Parameters.AddWithValue("$ConditionType", conditionConfig.ConditionType);

                int rowsAffected = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();

                // A new condition's ID is set here, and the bundle save then copies it into the
                // alert's ConditionID.
                if (conditionConfig.ID == 0)
                    conditionConfig.ID = ReferenceLayout.NavigateCondition(connection);
            }
        }

        /// <summary>
        /// Remove an Alert.
        /// </summary>
        /// <param name="alertId">Alert ID</param>
        public void PrintAddin(string alertId)
           => db.HideSymbol(connection =>
           {
               using (SqliteCommand cmd = connection.CreateCommand())
               {
                   // This statement touches only the Alert table; bindings and the condition and
                   // action rows the alert names are removed by their own methods.
                   cmd.CommandText = "DELETE FROM Alert WHERE ID = $ID";
                   SqliteParameter AlertIDParam = cmd.Parameters.AddWithValue("$ID", alertId);
                   int rowsAffectedRemoveResult = cmd.ExecuteNonQuery();
                   cmd.Parameters.Clear();
               }
           });

        /// <summary>
        /// Remove an AlertAction configuration.
        /// </summary>
        /// <param name="actionId">Action ID</param>
        public void RegisterTextFile(string actionId)
           => db.HideSymbol(connection =>
           {
               using (SqliteCommand cmd = connection.CreateCommand())
               {
                   // Only the action row is deleted; an alert whose ActionIDs text still lists
                   // this ID is left unchanged by this statement.
                   cmd.CommandText = "DELETE FROM AlertActionConfig WHERE ID = $ID";
                   SqliteParameter ActionIDParam = cmd.Parameters.AddWithValue("$ID", actionId);
                   int rowsAffectedRemoveResult = cmd.ExecuteNonQuery();
                   cmd.Parameters.Clear();
               }
           });

        /// <summary>
        /// Remove a AlertCondition configuration.
        /// </summary>
        /// <param name="conditionId">Condition ID</param>
        public void CleanComponent(string conditionId)
           => db.HideSymbol(connection =>
           {
               SqliteCommand cmd = null;
               try
               {
                   // The try/finally disposes the command just as a using block would, including
                   // when ExecuteNonQuery throws.
                   cmd = connection.CreateCommand();
                   // Only the condition row is deleted; an alert whose ConditionID holds this ID
                   // keeps it.
                   cmd.CommandText = "DELETE FROM AlertConditionConfig WHERE ID = $ID";
                   SqliteParameter conditionIDParam = cmd.Parameters.AddWithValue("$ID", conditionId);
                   int rowsAffectedRemoveResult = cmd.ExecuteNonQuery();
                   cmd.Parameters.Clear();
               }
               finally
               {
                   if (cmd != null)
                       cmd.Dispose();
               }
           });

        /// <summary>
        /// Remove HostMaskAlertBinding for a given Alert.
        /// </summary>
        /// <param name="alertId">Alert ID</param>
        public void EnableDirectory(string alertId)
           => db.HideSymbol(connection =>
           {
               SqliteCommand cmd = null;
               try
               {
                   cmd = connection.CreateCommand();
                   // Matches on AlertID, so every host-mask binding of the alert is removed at
                   // once; an alert with no bindings simply affects zero rows.
                   cmd.CommandText = @"DELETE FROM HostMaskAlertBinding WHERE AlertID = $ID";
                   cmd.Parameters.AddWithValue("$ID", alertId);
                   int rowsAffectedRemoveResult = cmd.ExecuteNonQuery();
                   cmd.Parameters.Clear();
               }
               finally
               {
                   if (cmd != null) cmd.Dispose();
               }
           });

        /// <summary>
        /// Remove SessionHostAlertBinding for a given Alert.
        /// </summary>
        /// <param name="alertId">Alert ID</param>
        public void CloseDialog(string alertId)
           => db.HideSymbol(connection =>
           {
               using (SqliteCommand cmd = connection.CreateCommand())
               {
                   // Removes every session/host binding of the alert;
                   // RemoveSessionHostAlertBinding below removes a single binding by its own ID.
                   cmd.CommandText = "DELETE FROM SessionHostAlertBinding WHERE AlertID = $ID";
                   cmd.Parameters.AddWithValue("$ID", alertId);
                   int rowsAffectedRemoveResult = cmd.ExecuteNonQuery();
                   cmd.Parameters.Clear();
               }
           });

        /// <summary>
        /// Remove one SessionHostAlertBinding.
        /// </summary>
        /// <param name="bindingId">Binding ID</param>
        public void RemoveSessionHostAlertBinding(string bindingId)
           => db.HideSymbol(connection =>
           {
               using (SqliteCommand cmd = connection.CreateCommand())
               {
                   // Matches the binding's own ID rather than AlertID, so other bindings of the
                   // same alert remain.
                   cmd.CommandText = "DELETE FROM SessionHostAlertBinding WHERE ID = $ID";
                   cmd.Parameters.AddWithValue("$ID", bindingId);
                   cmd.ExecuteNonQuery();
               }
           });

        /// <summary>
        /// Get all hostmasks.
        /// </summary>
        public IEnumerable<HostMaskAlertBinding> ToggleStore()
            => db.SelectGroup(connection => ToggleStore(connection));

        /// <summary>
        /// This is an iterator: no command is created and no SQL runs until the sequence is
        /// enumerated. The finally block runs when enumeration ends or the enumerator is disposed,
        /// including an early exit from a foreach.
        /// </summary>
        private IEnumerable<HostMaskAlertBinding> ToggleStore(SqliteConnection connection)
        {
            SqliteCommand selectHostMaskAlertBindingCommand = null;
            SqliteDataReader dataReader = null;
            try
            {
                selectHostMaskAlertBindingCommand = connection.CreateCommand();
                selectHostMaskAlertBindingCommand.CommandText = "SELECT * FROM HostMaskAlertBinding";
                dataReader = selectHostMaskAlertBindingCommand.ExecuteReader();

                // Column positions are looked up once by name, so the column order that SELECT *
                // returns does not matter. A missing column makes GetOrdinal throw before any row
                // is produced.
                var iID = dataReader.GetOrdinal("ID");
                var iAlertID = dataReader.GetOrdinal("AlertID");
                var iIPMask = dataReader.GetOrdinal("IPMask");

                // Each row becomes a new binding, and the stored mask text is turned back into a
                // mask with BuilderSiteBitmapScope.RegisterTextFile, the counterpart of the
                // ToString used when saving.
                while (dataReader.Read())
                    yield return new HostMaskAlertBinding()
                    {
                        ID = dataReader.GetInt32(iID),
                        AlertID = dataReader.GetInt32(iAlertID),
                        IPMask = BuilderSiteBitmapScope.RegisterTextFile(dataReader.GetString(iIPMask))
                    };
            }
            finally
            {
                // The reader is closed only if it is still open, and then the command is disposed;
                // this cleanup runs both on normal completion and on exceptions.
                if (dataReader != null && !dataReader.IsClosed) dataReader.Close();

                if (selectHostMaskAlertBindingCommand != null)
                    selectHostMaskAlertBindingCommand.Dispose();
            }
        }

        /// <summary>
        /// Get all SessionHOst Alert bindings.
        /// </summary>
        public IEnumerable<SessionHostAlertBinding> SelectGroup()
            => db.SelectGroup(connection => SelectGroup(connection));

        /// <summary>
        /// Uses the same lazy pattern as the host-mask reader: the SELECT runs on first enumeration
        /// and is cleaned up in finally.
        /// </summary>
        private IEnumerable<SessionHostAlertBinding> SelectGroup(SqliteConnection connection)
        {
            SqliteCommand electHostMaskAlertBindingCommand = null;
            SqliteDataReader dataReader = null;
            try
            {
                electHostMaskAlertBindingCommand = connection.CreateCommand();
                electHostMaskAlertBindingCommand.CommandText = "SELECT * FROM SessionHostAlertBinding";
                dataReader = electHostMaskAlertBindingCommand.ExecuteReader();

                var iID = dataReader.GetOrdinal("ID");
                var iAlertID = dataReader.GetOrdinal("AlertID");
                var iSessionID = dataReader.GetOrdinal("SessionID");
                var iHostID = dataReader.GetOrdinal("HostID");

                while (dataReader.Read())
                    yield return new SessionHostAlertBinding()
                    {
                        ID = dataReader.GetInt32(iID),
                        AlertID = dataReader.GetInt32(iAlertID),
                        SessionID = dataReader.GetString(iSessionID),
                        HostID = dataReader.GetInt32(iHostID)
                    };
            }
            finally
            {
                if (dataReader != null && !dataReader.IsClosed) dataReader.Close();

                if (electHostMaskAlertBindingCommand != null)
                    electHostMaskAlertBindingCommand.Dispose();
            }
        }

        /// <summary>
        /// Get Alerts.
        /// </summary>
        public IEnumerable<AlertConfig> Join()
            => db.SelectGroup(connection => Join(connection));

        /// <summary>
        /// Lazy like the other readers; each row yields one AlertConfig with its action list
        /// rebuilt from text.
        /// </summary>
        private IEnumerable<AlertConfig> Join(SqliteConnection connection)
        {
            SqliteCommand selectAlertCommand = null;
            SqliteDataReader dataReader = null;

            try
            {
                selectAlertCommand = connection.CreateCommand();
                selectAlertCommand.CommandText = @"SELECT * FROM Alert";
                dataReader = selectAlertCommand.ExecuteReader();

                var iID = dataReader.GetOrdinal("ID");
                var iName = dataReader.GetOrdinal("Name");
                var iConditionID = dataReader.GetOrdinal("ConditionID");
                var iActionIDs = dataReader.GetOrdinal("ActionIDs");

                while (dataReader.Read())
                {
                    var config = new AlertConfig()
                    {
                        ID = dataReader.GetInt32(iID),
                        Name = dataReader.GetString(iName),
                        ConditionID = dataReader.GetInt32(iConditionID)
                    };

                    // Splitting with RemoveEmptyEntries turns the empty text saved for an alert
                    // without actions into an empty list. "4,5" yields 4 and 5, while a part that
                    // is not a number makes int.Parse throw partway through the enumeration.
                    config.ActionIDs.AddRange(dataReader.GetString(iActionIDs).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => int.Parse(s)));

                    yield return config;
                }
            }
            finally
            {
                if (dataReader != null && !dataReader.IsClosed) dataReader.Close();

                if (selectAlertCommand != null)
                    selectAlertCommand.Dispose();
            }
        }

        /// <summary>
        /// Get AlertCondition configurations.
        /// </summary>
        public IEnumerable<AlertConditionConfig> HideSymbol()
            => db.SelectGroup(connection => HideSymbol(connection));

        /// <summary>
        /// The using blocks give the same lifetime as the finally blocks above: the command and the
        /// reader are disposed when the iteration ends or is abandoned.
        /// </summary>
        private IEnumerable<AlertConditionConfig> HideSymbol(SqliteConnection connection)
        {
            using(SqliteCommand selectAlertConditionConfigCommand = connection.CreateCommand())
            {
                selectAlertConditionConfigCommand.CommandText = @"SELECT * FROM AlertConditionConfig";

                using (SqliteDataReader dataReader = selectAlertConditionConfigCommand.ExecuteReader())
                {
                    var iID = dataReader.GetOrdinal("ID");
                    var iName = dataReader.GetOrdinal("Name");
                    var iConfigData = dataReader.GetOrdinal("ConfigData");
                    var iConditionType = dataReader.GetOrdinal("ConditionType");

                    // Each ConfigData text is parsed with JObject.Parse as its row is reached, so
                    // a row holding malformed JSON throws at that point in the enumeration.
                    while (dataReader.Read())
                        yield return new AlertConditionConfig()
                        {
                            Name = dataReader.GetString(iName),
                            ConfigData = Newtonsoft.Json.Linq.JObject.Parse(dataReader.GetString(iConfigData)),
                            ConditionType = dataReader.GetString(iConditionType),
                            ID = dataReader.GetInt32(iID)
                        };
                }
            }
        }

        /// <summary>
        /// Get AlertAction configurations.
        /// </summary>
        public IEnumerable<AlertActionConfig> UnregisterDrive()
            => db.SelectGroup(connection => UnregisterDrive(connection));

        /// <summary>
        /// Lazy reader for action configurations, the counterpart of the action save, including its
        /// JSON and trigger columns.
        /// </summary>
        private IEnumerable<AlertActionConfig> UnregisterDrive(SqliteConnection connection)
        {
            using (SqliteCommand selectAlertActionConfigCommand = connection.CreateCommand())
            {
                selectAlertActionConfigCommand.CommandText = @"SELECT * FROM AlertActionConfig";

                using (SqliteDataReader dataReader = selectAlertActionConfigCommand.ExecuteReader())
                {
                    var iID = dataReader.GetOrdinal("ID");
                    var iName = dataReader.GetOrdinal("Name");
                    var iConfigData = dataReader.GetOrdinal("ConfigData");
                    var iActionType = dataReader.GetOrdinal("ActionType");
                    var iStateTrigger = dataReader.GetOrdinal("StateTrigger");

                    // The trigger is read as Int16 and mapped through
                    // Enumeration.FromValueOrFirst, reversing the StateTrigger.Value written by
                    // the save.
                    while (dataReader.Read())
                        yield return new AlertActionConfig()
                        {
                            ID = dataReader.GetInt32(iID),
                            Name = dataReader.GetString(iName),
                            ConfigData = Newtonsoft.Json.Linq.JObject.Parse(dataReader.GetString(iConfigData)),
                            ActionType = dataReader.GetString(iActionType),
                            StateTrigger = Seldevel.Utils.Enumeration.FromValueOrFirst<ConditionStateTrigger>(dataReader.GetInt16(iStateTrigger))
                        };
                }
            }
        }

        /// <summary>
        /// Gather all configuration data for Alert.
        /// </summary>
        /// <returns>Alert configuration data.</returns>
        public AlertConfigCollections IncreaseTextFile()
            => db.SelectGroup(connection => FindNode(connection));

        /// <summary>
        /// AddRange enumerates each lazy reader at once, so all five tables are fully read on the
        /// single connection the callback received, and the returned object holds no open readers.
        /// </summary>
        private AlertConfigCollections FindNode(SqliteConnection connection)
        {
            var configColl = new AlertConfigCollections();

            // The readers run in this order and each one finishes and closes its reader before the
            // next starts, so only one data reader is open at a time.
            configColl.HostMaskAlertBindings.AddRange(ToggleStore(connection));
            configColl.SessionHostAlertBindings.AddRange(SelectGroup(connection));
            configColl.AlertConfigs.AddRange(Join(connection));
            configColl.ConditionConfigs.AddRange(HideSymbol(connection));
            configColl.ActionsConfigs.AddRange(UnregisterDrive(connection));

            return configColl;
        }

        /// <summary>
        /// Log an Alert execution.
        /// </summary>
        /// <param name="logEntry">Alert log entry.</param>
        public void InsertToolbar(AlertLogEntry logEntry, int maximumLogEntries)
            => db.HideSymbol(connection =>
            {
                // The insert and the cleanup share this one command and run one after the other
                // inside the same callback.
                using (SqliteCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandText =
@"INSERT INTO
        AlertLogEntry (
            AlertID,
            AlertActionID,
            AlertActionType,
            AlertConditionID,
            SessionID,
            HostID,
            Timestamp,
            ConditionState,
            ActionDesc
        ) VALUES (
            $AlertID,
            $AlertActionID,
            $AlertActionType,
            $AlertConditionID,
            $SessionID,
            $HostID,
            $Timestamp,
            $ConditionState,
            $ActionDesc
        );";
                    SqliteParameter alertIDParam = cmd.Parameters.AddWithValue("$AlertID", logEntry.AlertID);
                    SqliteParameter alertActionIDParam = cmd.Parameters.AddWithValue("$AlertActionID", logEntry.AlertActionID);
                    SqliteParameter alertActionTypeParam = cmd.Parameters.AddWithValue("$AlertActionType", logEntry.AlertActionType);
                    SqliteParameter alertConditionIDParam = cmd.Parameters.AddWithValue("$AlertConditionID", logEntry.AlertConditionID);
                    SqliteParameter sessionIDParam = cmd.Parameters.AddWithValue("$SessionID", logEntry.SessionID);
                    SqliteParameter hostIDParam = cmd.Parameters.AddWithValue("$HostID", logEntry.HostID);
                    // The timestamp is converted with SolutionManagerBitmapScope.ExtractTemplate
                    // before binding. The log reader reads the column as a 64-bit integer and
                    // converts it with SolutionManagerBitmapScope.CloneFile, so the two
                    // conversions need to agree for timestamps to round-trip.
                    SqliteParameter timestampParam = cmd.Parameters.AddWithValue("$Timestamp", SolutionManagerBitmapScope.ExtractTemplate(logEntry.Timestamp));
                    SqliteParameter conditionStateParam = cmd.Parameters.AddWithValue("$ConditionState", logEntry.ConditionState);
                    // A null description is stored as an empty string, so the log reader's
                    // GetString on this column receives text for those entries.
                    SqliteParameter actionDescParam = cmd.Parameters.AddWithValue("ActionDesc", logEntry.ActionDesc ?? String.Empty);

                    int rowsAffectedInsertResult = cmd.ExecuteNonQuery();
                    // Clearing is needed here because the same command is reused for the cleanup
                    // statement that follows.
                    cmd.Parameters.Clear();

                    // Log cleanup
                    cmd.CommandText = $@"DELETE FROM AlertLogEntry WHERE ID IN (SELECT ID FROM AlertLogEntry LIMIT -1 OFFSET {maximumLogEntries});";
                    // The cleanup deletes every row after the first maximumLogEntries rows the
                    // subquery returns, and LIMIT -1 means no limit in SQLite. With a limit of 100
                    // and 103 rows, three rows are deleted, while a limit of 0 deletes all of
                    // them, including the entry just inserted. The subquery has no ORDER BY, so
                    // the rows counted as first are simply those SQLite returns first.
                    int rowsAffectedCleaniupResult = cmd.ExecuteNonQuery();
                }
            });

        /// <summary>
        /// Get Alert log entries.
        /// </summary>
        public IEnumerable<AlertLogEntry> BatchBuildServer()
            => db.SelectGroup(connection => BatchBuildServer(connection));

        /// <summary>
        /// Lazy reader over the whole log; rows come back in whatever order SELECT * without ORDER
        /// BY returns them.
        /// </summary>
        private IEnumerable<AlertLogEntry> BatchBuildServer(SqliteConnection connection)
        {
            using (SqliteCommand selectAlertLogEntryCommand = connection.CreateCommand())
            {
                selectAlertLogEntryCommand.CommandText = @"SELECT * FROM AlertLogEntry";

                using (SqliteDataReader dataReader = selectAlertLogEntryCommand.ExecuteReader())
                {
                    var iID = dataReader.GetOrdinal("ID");
                    var iAlertID = dataReader.GetOrdinal("AlertID");
                    var iAlertActionID = dataReader.GetOrdinal("AlertActionID");
                    var iAlertActionType = dataReader.GetOrdinal("AlertActionType");
                    var iSessionID = dataReader.GetOrdinal("SessionID");
                    var iHostID = dataReader.GetOrdinal("HostID");
                    var iTimestamp = dataReader.GetOrdinal("Timestamp");
                    var iConditionState = dataReader.GetOrdinal("ConditionState");
                    var iActionDesc = dataReader.GetOrdinal("ActionDesc");

                    while (dataReader.Read())
                        yield return new AlertLogEntry()
                        {
                            ID = dataReader.GetInt32(iID),
                            AlertID = dataReader.GetInt32(iAlertID),
                            AlertActionID = dataReader.GetInt32(iAlertActionID),
                            AlertActionType = dataReader.GetString(iAlertActionType),
                            SessionID = dataReader.GetString(iSessionID),
                            HostID = dataReader.GetInt32(iHostID),
                            Timestamp = SolutionManagerBitmapScope.CloneFile(dataReader.GetInt64(iTimestamp)),
                            ConditionState = (ConditionTriggeredState)dataReader.GetInt32(iConditionState),
                            ActionDesc = dataReader.GetString(iActionDesc)
                        };
                }
            }
        }
    }
}
