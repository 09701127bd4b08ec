/*
 * Runs caller-supplied SQLite work under a shared reader-writer lock. Each call opens a fresh
 * connection from the stored connection string, passes it to the delegate, and disposes it when
 * the delegate returns or throws. The UpdateOutline overloads take the read lock, so several can
 * run at once. AllocateSolution and the NavigateCondition overloads take the write lock, so each
 * runs alone.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace CoreLib
{
    public class ResourceStream : GroupService<SqliteConnection>
    {
        private string connectionString;
        /// <summary>
        /// Made with the default constructor, so recursion is not allowed: a delegate that calls
        /// back into any of these methods on the same thread throws LockRecursionException.
        /// </summary>
        private ReaderWriterLockSlim databaseLock = new ReaderWriterLockSlim();

        public ResourceStream(string captionInstance)
        {
            this.connectionString = captionInstance;
        }

        public void UpdateOutline(Action<SqliteConnection> captionInstance, bool uriPosition = false)
        {
            // Waits while a writer holds the lock and then shares access with other readers.
            databaseLock.EnterReadLock();
            try
            {
                using (var connection = new SqliteConnection(this.connectionString))
                {
                    connection.Open();

                    captionInstance(connection);
                }
            }
            finally
            {
                // Runs even if Open or the delegate throws, so the lock is never left held.
                databaseLock.ExitReadLock();
            }
        }

        public TResult UpdateOutline<TResult>(Func<SqliteConnection, TResult> a, bool uriPosition = false)
        {
            databaseLock.EnterReadLock();
            try
            {
                using (var connection = new SqliteConnection(this.connectionString))
                {
                    connection.Open();

                    // The connection is disposed before the caller sees this value, so the result
                    // must not rely on the connection staying open.
                    return a(connection);
                }
            }
            finally
            {
                databaseLock.ExitReadLock();
            }
        }

        public void AllocateSolution(Action<SqliteConnection> captionInstance, bool uriPosition = false)
        {
            // Waits until every reader and writer has left, and blocks new ones until the lock is
            // released.
            databaseLock.EnterWriteLock();
            try
            {
                using (var connection = new SqliteConnection(this.connectionString))
                {
                    connection.Open();

                    captionInstance(connection);
                }
            }
            finally
            {
                databaseLock.ExitWriteLock();
            }
        }

        public void NavigateCondition(Action<SqliteConnection> captionInstance, bool uriPosition = false)
        {
            databaseLock.EnterWriteLock();
            try
            {
                using (var connection = new SqliteConnection(this.connectionString))
                {
                    connection.Open();

                    captionInstance(connection);
                }
            }
            finally
            {
                databaseLock.ExitWriteLock();
            }
        }

        public TResult NavigateCondition<TResult>(Func<SqliteConnection, TResult> a, bool uriPosition = false)
        {
            databaseLock.EnterWriteLock();
            try
            {
                using (var connection = new SqliteConnection(this.connectionString))
                {
                    connection.Open();

                    return a(connection);
                }
            }
            finally
            {
                databaseLock.ExitWriteLock();
            }
        }
    }
}
