using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

namespace CoreLib
{
    /// <summary>
    /// Writes the host views of one aggregation bucket (the rows ContextStream reads back per host).
    /// </summary>
    internal static class HostViewWriter
    {
        private const string InsertHostView =
            "INSERT INTO HostViews (SessionDbID, Timestamp, BucketSize, HostDbID, LatencyAverage, LatencyMinimum, LatencyMaximum, SentCount, LostCount, Jitter, HasStartStop, HasNonParticipating) " +
            "VALUES (@session, @time, @bucket, @host, @avg, @min, @max, @sent, @lost, @jitter, @startStop, @nonParticipating)";

        public static void LoadSolution(this SqliteConnection connection, long sessionID, DateTime sessionStart, TimeSpan bucketSize, IEnumerable<MethodToken> hosts)
        {
            using (SqliteTransaction transaction = connection.BeginTransaction())
            using (SqliteCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = InsertHostView;
                foreach (MethodToken host in hosts)
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@session", sessionID);
                    cmd.Parameters.AddWithValue("@time", Utils.SolutionManagerBitmapScope.ExtractTemplate(sessionStart));
                    cmd.Parameters.AddWithValue("@bucket", (int)bucketSize.TotalMilliseconds);
                    cmd.Parameters.AddWithValue("@host", host.HostDbID);
                    cmd.Parameters.AddWithValue("@avg", host.LatencyAverage);
                    cmd.Parameters.AddWithValue("@min", host.LatencyMinimum);
                    cmd.Parameters.AddWithValue("@max", host.LatencyMaximum);
                    cmd.Parameters.AddWithValue("@sent", host.SentCount);
                    cmd.Parameters.AddWithValue("@lost", host.LostCount);
                    cmd.Parameters.AddWithValue("@jitter", host.Jitter);
                    cmd.Parameters.AddWithValue("@startStop", host.HasStartStop);
                    cmd.Parameters.AddWithValue("@nonParticipating", host.HasNonParticipating);
                    cmd.ExecuteNonQuery();
                }
                transaction.Commit();
            }
        }
    }
}
