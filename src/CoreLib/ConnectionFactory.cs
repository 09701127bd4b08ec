/*
 * Stores and loads squads, squad sessions, squad summaries and summary entries in a SQLite
 * database. Every method passes a delegate that receives a SqliteConnection to the AssemblyTree:
 * SelectGroup when a value is returned, HideSymbol when nothing is. Each command text and
 * parameter name comes from StubToken.NavigateCondition, looked up by number. Save methods pick
 * insert or update from a DbID of zero and write the new id back onto the object they were given.
 * List readers pass any row that fails to parse to the exception handler and keep reading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seldevel.Persistence;
using Microsoft.Data.Sqlite;
using Utils;

namespace CoreLib
{
    internal class ConnectionFactory : ImageQueue
    {
        /// <summary>
        /// All database work goes through this object. Queries that produce a value use
        /// SelectGroup, and statements with no result use HideSymbol.
        /// </summary>
        private AssemblyTree connection;

        /// <summary>
        /// Receives exceptions thrown while one row is turned into an object in the list readers
        /// (ExtractTemplate, IncreaseTextFile, ReadSquads). No other method in this class catches
        /// exceptions, and this field is the only place those row errors go.
        /// </summary>
        private Action<Exception> exceptionHandler;

        /// <summary>
        /// Stores both arguments as given, with no null checks. A null handler would only fail
        /// later, when a row first fails to parse.
        /// </summary>
        public ConnectionFactory(AssemblyTree connection, Action<Exception> exceptionHandler)
        {
            this.connection = connection;
            this.exceptionHandler = exceptionHandler;
        }

        /// <summary>
        /// Loads every squad through ReadSquads and sorts the list by creation time before
        /// returning it as an array. An empty table gives an empty array.
        /// </summary>
        public ISquad[] NavigateCondition()
        {
            List<ISquad> squadL = new List<ISquad>();
            squadL = connection.SelectGroup(ReadSquads);

            // The comparer passes y before x, so the order is reversed from what passing x first
            // would give. TotalSeconds is cast to int, which truncates: a gap of 2.7 seconds
            // compares as 2, and squads created less than a second apart compare as equal.
            // List.Sort is not stable, so such equal squads can come back in any order.
            squadL.Sort((x, y) => (int)ReferenceService.NavigateCondition(y.CreatedTimestamp, x.CreatedTimestamp).TotalSeconds);

            return squadL.ToArray();
        }

        /// <summary>
        /// Runs four statements on one command in sequence, all keyed by the same squad id.
        /// </summary>
        public void UpdateOutline(int squadDbID)
        {
            connection.HideSymbol(dbCon =>
            {
                using (SqliteCommand command = dbCon.CreateCommand())
                {
                    // This one parameter is bound once and never cleared. It therefore serves all
                    // four statements below, which are run one after another by only changing
                    // CommandText.
                    command.Parameters.AddWithValue(StubToken.NavigateCondition(16743), squadDbID);
        
                    command.CommandText = StubToken.NavigateCondition(142551);
                    command.ExecuteNonQuery();
        
                    command.CommandText = StubToken.NavigateCondition(142618);
                    command.ExecuteNonQuery();
        
                    command.CommandText = StubToken.NavigateCondition(142709);
                    var sessionRowsDeleted = command.ExecuteNonQuery();
        
                    command.CommandText = StubToken.NavigateCondition(142802);
                    var memberRowsDeleted = command.ExecuteNonQuery();
                }
            });
        }

        /// <summary>
        /// Saves a squad. A DbID of 0 means the squad has no row yet and is inserted, and any other
        /// value updates the existing row.
        /// </summary>
        public void AllocateSolution(ISquad squad)
        {
            connection.HideSymbol(dbCon =>
            {
                using (SqliteCommand command = dbCon.CreateCommand())
                {
                    command.Parameters.AddWithValue(StubToken.NavigateCondition(142905), squad.Guid.ToString());
                    // The timestamp is stored after conversion by
                    // SolutionManagerBitmapScope.ExtractTemplate. The readers turn it back with
                    // SolutionManagerBitmapScope.CloneFile from an Int64 column, so the two
                    // conversions must stay paired.
                    command.Parameters.AddWithValue(StubToken.NavigateCondition(142916), SolutionManagerBitmapScope.ExtractTemplate(squad.CreatedTimestamp));
                    command.Parameters.AddWithValue(StubToken.NavigateCondition(36251), squad.Description);

                    if (squad.DbID == 0)
                    {
                        command.CommandText = StubToken.NavigateCondition(142951);
                        var rowsInserted = command.ExecuteNonQuery();
                        command.Parameters.Clear();
                        
                        // After the insert, the new row id is taken on the same connection and
                        // written onto the squad. Later saves of this same object then take the
                        // update branch instead of inserting a second row.
                        squad.DbID = ReferenceLayout.NavigateCondition(dbCon);
                    }
                    else
                    {
                        // The update path alone needs the row id, so it is added to the three
                        // values already bound above.
                        command.Parameters.AddWithValue(StubToken.NavigateCondition(16743), squad.DbID);
        
                        command.CommandText = StubToken.NavigateCondition(143285);
                        var rowsInserted = command.ExecuteNonQuery();
                        command.Parameters.Clear();
                    }
                }

            });
        }
        
        /// <summary>
        /// Returns the sessions stored for one squad id. When nothing matches, the result is an
        /// empty array.
        /// </summary>
        public ISquadSession[] ExtractTemplate(int squadDbID)
        {
            List<ISquadSession> squadSessionL = new List<ISquadSession>();
            squadSessionL = connection.SelectGroup(dbCon =>
            {
                List<ISquadSession> squadSessionL_2 = new List<ISquadSession>();
                // This command is not in a using block. The finally block below disposes it
                // instead, so it is released even if ExecuteReader or the parameter setup throws.
                SqliteCommand command = dbCon.CreateCommand();
                try
                {
                    command.CommandText = StubToken.NavigateCondition(143675);
                    command.Parameters.AddWithValue(StubToken.NavigateCondition(143989), squadDbID);
        
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // A row that fails, for example on a null or wrongly typed column,
                            // goes to the exception handler and is left out of the result. The
                            // loop then goes on to the next row.
                            try
                            {
                                SquadSession tmp = new SquadSession();
                                tmp.DbID = reader.GetInt32(reader.GetOrdinal(StubToken.NavigateCondition(2321)));
                                tmp.SessionID = reader.GetString(reader.GetOrdinal(StubToken.NavigateCondition(25073)));
                                
                                tmp.ConfigID = reader.GetString(reader.GetOrdinal(StubToken.NavigateCondition(144006)));
                                tmp.TraceInterval = reader.GetInt32(reader.GetOrdinal(StubToken.NavigateCondition(144023)));
                                tmp.RunningState = reader.GetInt32(reader.GetOrdinal(StubToken.NavigateCondition(144050)));

                                squadSessionL_2.Add(tmp);
                            }
                            catch (Exception ex)
                            {
                                exceptionHandler(ex);
                            }
                        }
                    }
                }
                finally
                {

                    if (command != null) command.Dispose();

                }
                return squadSessionL_2;
            });
            return squadSessionL.ToArray();
        }

        /// <summary>
        /// Upserts a session. It first runs one statement with all five values bound, and runs a
        /// second statement only when the first touched no rows.
        /// </summary>
        public void CloneFile(ISquadSession squadSession)
        {
            connection.HideSymbol(dbCon =>
            {
                using (SqliteCommand command = dbCon.CreateCommand())
                {
                    command.CommandText = StubToken.NavigateCondition(144075);
                    command.Parameters.AddWithValue(StubToken.NavigateCondition(144509), squadSession.ConfigID);
                    command.Parameters.AddWithValue(StubToken.NavigateCondition(144528), squadSession.TraceInterval);
    
                    command.Parameters.AddWithValue(StubToken.NavigateCondition(16187), squadSession.SessionID);
    
                    command.Parameters.AddWithValue(StubToken.NavigateCondition(143989), squadSession.SquadDbID);
                    command.Parameters.AddWithValue(StubToken.NavigateCondition(144557), squadSession.RunningState);
    
                    var rowsUpdated = command.ExecuteNonQuery();
                    // Zero affected rows means no existing row matched. The insert that follows
                    // reuses the parameters still bound to the command, so nothing is rebound
                    // between the two statements.
                    if (rowsUpdated == 0)
                    {
                        command.CommandText = StubToken.NavigateCondition(144584);
                        var rowsInserted = command.ExecuteNonQuery();
                    }
                    command.Parameters.Clear();

                }

            });
        }
        
        /// <summary>
        /// Looks up one squad by its Guid string and reads at most the first row returned.
        /// </summary>
        public ISquad RegisterPackage(string squadGuId)
        {
            return connection.SelectGroup(dbCon =>
            {
                using (SqliteCommand command = dbCon.CreateCommand())
                {
                    command.CommandText = StubToken.NavigateCondition(144988);
                    command.Parameters.AddWithValue(StubToken.NavigateCondition(142905), squadGuId);
        
                    using (var reader = command.ExecuteReader())
                    {
                        // When no row matches, the shared DockingPaneStream.captionInstance is
                        // returned instead of null. Callers must compare against that value to
                        // detect a missing squad.
                        if (!reader.Read()) return DockingPaneStream.captionInstance;
        
                        // The Guid is parsed from the argument rather than read from the row. A
                        // malformed string is only found here, after a row matched, and its
                        // FormatException is not caught.
                        return new Squad
                        {
                            Guid = Guid.Parse(squadGuId),
                            DbID = reader.GetInt32(reader.GetOrdinal(StubToken.NavigateCondition(2321))),
                            Description = reader.GetString(reader.GetOrdinal(StubToken.NavigateCondition(52946))),
                            CreatedTimestamp = SolutionManagerBitmapScope.CloneFile(reader.GetInt64(reader.GetOrdinal(StubToken.NavigateCondition(52969))))
                        };
                    }
                }

            });
        }
        
        /// <summary>
        /// Runs one statement keyed by the squad row id.
        /// </summary>
        public void PrintAddin(int squadDbID)
        {
            connection.HideSymbol(dbCon =>
            {
                using (SqliteCommand command = dbCon.CreateCommand())
                {
                    command.CommandText = StubToken.NavigateCondition(145132);
                    command.Parameters.AddWithValue(StubToken.NavigateCondition(16743), squadDbID);
        
                    var rowsDeleted = command.ExecuteNonQuery();

                }

            });
        }
        
        /// <summary>
        /// Runs two statements in sequence, each bound to the same session id and squad id.
        /// </summary>
        public void PrintAddin(string sessionID, int squadDbID)
        {
            connection.HideSymbol(dbCon =>
            {
                using (SqliteCommand command = dbCon.CreateCommand())
                {
                    command.CommandText = StubToken.NavigateCondition(145213);
                    command.Parameters.AddWithValue(StubToken.NavigateCondition(16187), sessionID);
                    command.Parameters.AddWithValue(StubToken.NavigateCondition(143989), squadDbID);
        
                    command.ExecuteNonQuery();
                    // The parameters are cleared and bound again with the same names and values
                    // before the second statement runs.
                    command.Parameters.Clear();

                    command.CommandText = StubToken.NavigateCondition(145369);
                    command.Parameters.AddWithValue(StubToken.NavigateCondition(16187), sessionID);
                    command.Parameters.AddWithValue(StubToken.NavigateCondition(143989), squadDbID);

                    var rowsDeleted = command.ExecuteNonQuery();
                    command.Parameters.Clear();
                }

            });
        }
        
        /// <summary>
        /// Runs two statements keyed by the session id, clearing and rebinding the single parameter
        /// between them.
        /// </summary>
        public void InsertToolbar(string sessionID)
        {
            connection.HideSymbol(dbCon =>
            {
                using (SqliteCommand command = dbCon.CreateCommand())
                {
                    command.CommandText = StubToken.NavigateCondition(105388);
                    command.Parameters.AddWithValue(StubToken.NavigateCondition(16187), sessionID);
                    var rowsDeleted = command.ExecuteNonQuery();
                    command.Parameters.Clear();
        
                    command.CommandText = StubToken.NavigateCondition(105499);
                    command.Parameters.AddWithValue(StubToken.NavigateCondition(16187), sessionID);
                    command.ExecuteNonQuery();
                    command.Parameters.Clear();

                }

            });
        }
        
        /// <summary>
        /// Saves a summary with the same insert-or-update rule as squads, where a DbID of 0 means
        /// insert.
        /// </summary>
        public void RegisterTextFile(ISquadSummary summary)
        {
            connection.HideSymbol(dbCon =>
            {
                using (SqliteCommand command = dbCon.CreateCommand())
                {
                    command.Parameters.AddWithValue(StubToken.NavigateCondition(142905), summary.Guid.ToString());
                    command.Parameters.AddWithValue(StubToken.NavigateCondition(36251), summary.Description);
                    command.Parameters.AddWithValue(StubToken.NavigateCondition(143989), summary.SquadDbID);
                    // The flag is stored as 1 or 0. IncreaseTextFile reads it back with == 1, so
                    // any other stored value loads as false.
                    command.Parameters.AddWithValue(StubToken.NavigateCondition(145537), summary.IsAllTargets ? 1 : 0);
        
                    if (summary.DbID == 0)
                    {
                        command.CommandText = StubToken.NavigateCondition(145564);
                        var rowsInserted = command.ExecuteNonQuery();
                        command.Parameters.Clear();
        
                        // The new id is written onto the summary. Entries saved afterwards through
                        // CleanComponent need it as their SummaryDbID, which must not be 0.
                        summary.DbID = ReferenceLayout.NavigateCondition(dbCon);
                    }
                    else
                    {
                        command.Parameters.AddWithValue(StubToken.NavigateCondition(16743), summary.DbID);
        
                        command.CommandText = StubToken.NavigateCondition(145936);
                        var rowsInserted = command.ExecuteNonQuery();
                        command.Parameters.Clear();
                    }
                }

            });
        }
        
        /// <summary>
        /// Loads a squad's summaries with their entries attached, using two queries on one command.
        /// </summary>
        public ISquadSummary[] IncreaseTextFile(int squadDbID)
        {
            List<ISquadSummary> squadSummaryL = new List<ISquadSummary>();

            squadSummaryL = connection.SelectGroup(dbCon =>
            {
                List<ISquadSummary> squadSummaryL_2 = new List<ISquadSummary>();
                using (SqliteCommand command = dbCon.CreateCommand())
                {
                    command.CommandText = StubToken.NavigateCondition(146366);
                    command.Parameters.AddWithValue(StubToken.NavigateCondition(143989), squadDbID);
        
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            try
                            {
                                SquadSummary tmp = new SquadSummary();
                                tmp.DbID = reader.GetInt32(reader.GetOrdinal(StubToken.NavigateCondition(2321)));
                                tmp.Guid = Guid.Parse(reader.GetString(reader.GetOrdinal(StubToken.NavigateCondition(52937))));
                                tmp.SquadDbID = reader.GetInt32(reader.GetOrdinal(StubToken.NavigateCondition(146666)));
                                tmp.Description = reader.GetString(reader.GetOrdinal(StubToken.NavigateCondition(52946)));
                                tmp.IsAllTargets = reader.GetInt32(reader.GetOrdinal(StubToken.NavigateCondition(71064))) == 1;
        
                                squadSummaryL_2.Add(tmp);
                            }
                            catch (Exception ex)
                            {
                                exceptionHandler(ex);
                            }
                        }
                    }

                    // The squad id parameter bound for the first query is still on the command, so
                    // the second query reuses it. The first reader was disposed at the end of its
                    // using block, before this second ExecuteReader runs.
                    command.CommandText = StubToken.NavigateCondition(146681);
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            try
                            {
                                SquadSummaryEntry tmp = new SquadSummaryEntry();
                                tmp.DbID = reader.GetInt32(reader.GetOrdinal(StubToken.NavigateCondition(2321)));
                                tmp.SummaryDbID = reader.GetInt32(reader.GetOrdinal(StubToken.NavigateCondition(146879)));
                                tmp.SquadDbID = reader.GetInt32(reader.GetOrdinal(StubToken.NavigateCondition(146666)));
                                tmp.SessionID = reader.GetString(reader.GetOrdinal(StubToken.NavigateCondition(25073)));
                                tmp.HostID = reader.GetInt32(reader.GetOrdinal(StubToken.NavigateCondition(51835)));

                                // Each entry is matched to its summary by SummaryDbID through a
                                // linear search. For example, with summaries 5 and 7 loaded, an
                                // entry with SummaryDbID 7 joins summary 7. An entry pointing to
                                // 9, or to a summary whose row failed to parse, is dropped without
                                // any report.
                                ISquadSummary associatedSummary = squadSummaryL_2.FirstOrDefault(x => x.DbID == tmp.SummaryDbID);
                                if (associatedSummary != null)
                                {
                                    associatedSummary.Entries.Add(tmp);
                                }
                            }
                            catch (Exception ex)
                            {
                                exceptionHandler(ex);
                            }
                        }
                    }
                }
                return squadSummaryL_2;
            });
            return squadSummaryL.ToArray();
        }
        
        /// <summary>
        /// Runs two statements in sequence, each keyed by the summary id and bound under the same
        /// parameter name.
        /// </summary>
        public void CloseDialog(int summaryDbId)
        {
            connection.HideSymbol(dbCon =>
            {
                using (SqliteCommand command = dbCon.CreateCommand())
                {
                    command.CommandText = StubToken.NavigateCondition(146898);
                    command.Parameters.AddWithValue(StubToken.NavigateCondition(16743), summaryDbId);
        
                    var rowsDeleted = command.ExecuteNonQuery();
                    command.Parameters.Clear();
        
                    command.CommandText = StubToken.NavigateCondition(146981);
                    command.Parameters.AddWithValue(StubToken.NavigateCondition(16743), summaryDbId);
        
                    var rowsDeletedSummaries = command.ExecuteNonQuery();
                    command.Parameters.Clear();
                }

            });
            
        }
        
        /// <summary>
        /// Saves a summary entry. A DbID of 0 inserts it and any other value updates the existing
        /// row.
        /// </summary>
        public void CleanComponent(ISquadSummaryEntry entry)
        {
            connection.HideSymbol(dbCon =>
            {
                // An entry must belong to a saved summary. This throw happens inside the delegate,
                // before any command is created.
                if (entry.SummaryDbID == 0) throw new Exception(StubToken.NavigateCondition(147088));
                using (SqliteCommand command = dbCon.CreateCommand())
                {
                    if (entry.DbID == 0)
                    {
                        command.CommandText = StubToken.NavigateCondition(147266);
                        command.Parameters.AddWithValue(StubToken.NavigateCondition(147600), entry.SummaryDbID);
                        command.Parameters.AddWithValue(StubToken.NavigateCondition(143989), entry.SquadDbID);
                        command.Parameters.AddWithValue(StubToken.NavigateCondition(16187), entry.SessionID);
                        command.Parameters.AddWithValue(StubToken.NavigateCondition(17188), entry.HostID);
        
                        var rowsInserted = command.ExecuteNonQuery();
                        command.Parameters.Clear();
        
                        // The inserted row's id is written back onto the entry, as in the other
                        // save methods.
                        entry.DbID = ReferenceLayout.NavigateCondition(dbCon);
                        
                    }
                    else
                    {
                        // The update binds the row id together with all four values, so every
                        // column given here is rewritten.
                        command.CommandText = StubToken.NavigateCondition(147621);
                        command.Parameters.AddWithValue(StubToken.NavigateCondition(16743), entry.DbID);
                        command.Parameters.AddWithValue(StubToken.NavigateCondition(147600), entry.SummaryDbID);
                        command.Parameters.AddWithValue(StubToken.NavigateCondition(143989), entry.SquadDbID);
                        command.Parameters.AddWithValue(StubToken.NavigateCondition(16187), entry.SessionID);
                        command.Parameters.AddWithValue(StubToken.NavigateCondition(17188), entry.HostID);
        
                        var rowsUpdated = command.ExecuteNonQuery();
                        command.Parameters.Clear();
                    }
                }

            });
        }
        
        /// <summary>
        /// Runs one statement keyed by the squad row id.
        /// </summary>
        public void EnableDirectory(int squadDbID)
        {
            connection.HideSymbol(dbCon =>
            {
                using (SqliteCommand command = dbCon.CreateCommand())
                {
                    command.CommandText = StubToken.NavigateCondition(148045);
                    command.Parameters.AddWithValue(StubToken.NavigateCondition(16743), squadDbID);
                    var rowsDeleted = command.ExecuteNonQuery();
                    command.Parameters.Clear();

                }

            });
        }

        /// <summary>
        /// Runs one statement that matches on the summary id, the session id and the host id
        /// together.
        /// </summary>
        public void EnableDirectory(int summaryDbID, string sessionID, int hostID)
        {
            connection.HideSymbol(dbCon =>
            {
                using (SqliteCommand command = dbCon.CreateCommand())
                {
                    command.CommandText = StubToken.NavigateCondition(148138);
                    command.Parameters.AddWithValue(StubToken.NavigateCondition(147600), summaryDbID);
                    command.Parameters.AddWithValue(StubToken.NavigateCondition(16187), sessionID);
                    command.Parameters.AddWithValue(StubToken.NavigateCondition(17188), hostID);
                    var rowsDeleted = command.ExecuteNonQuery();
                    command.Parameters.Clear();
                }
            });
        }

        /// <summary>
        /// Reads every squad row into a list. It is passed as a method group to SelectGroup by
        /// NavigateCondition.
        /// </summary>
        private List<ISquad> ReadSquads(SqliteConnection dbCon)
        {
            List<ISquad> squadL_2 = new List<ISquad>();
            using (SqliteCommand command = dbCon.CreateCommand())
            {
                command.CommandText = StubToken.NavigateCondition(52749);

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A row that fails to parse, for example on a malformed Guid or a wrongly
                        // typed timestamp, goes to the exception handler and is skipped. The rest
                        // of the rows are still read.
                        try
                        {
                            Squad tmp = new Squad();
                            tmp.DbID = reader.GetInt32(reader.GetOrdinal(StubToken.NavigateCondition(2321)));
                            tmp.Guid = Guid.Parse(reader.GetString(reader.GetOrdinal(StubToken.NavigateCondition(52937))));
                            tmp.Description = reader.GetString(reader.GetOrdinal(StubToken.NavigateCondition(52946)));
                            tmp.CreatedTimestamp = SolutionManagerBitmapScope.CloneFile(reader.GetInt64(reader.GetOrdinal(StubToken.NavigateCondition(52969))));

                            squadL_2.Add(tmp);
                        }
                        catch (Exception ex)
                        {
                            exceptionHandler(ex);
                        }
                    }
                }
            }
            return squadL_2;
        }
    }
}
