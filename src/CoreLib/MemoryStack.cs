/*
 * Runs a single SQLite command whose SQL text and setup are supplied by subclasses.
 * RegisterPackage must be called first: it stores the connection, subscribes to its state changes,
 * creates the command with text from PrintAddin, then calls AllocateSolution. Other methods add
 * parameters to, attach a transaction to, or execute that shared command. When the connection
 * closes or the object is disposed, the command is disposed and the field reassigned.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Data;

namespace CoreLib
{
    public abstract class MemoryStack : IDisposable
    {
        protected SqliteCommand command;
        protected bool isDisposed;

        protected SqliteConnection connection;
        protected bool isOptimized;

        protected MemoryStack() { }

        protected virtual string UpdateOutline => "";

        protected abstract string NavigateCondition { get; }

        public virtual void RegisterPackage(SqliteConnection captionInstance, bool uriPosition = false)
        {
            connection = captionInstance;
            connection.StateChange += RegisterTextFile;

            isOptimized = uriPosition;
            command = connection.CreateCommand();
            command.CommandText = PrintAddin();
            // Called after CommandText is set, so subclass setup such as adding parameters through
            // CloseDialog runs against a ready command.
            AllocateSolution();
        }

        protected string PrintAddin()
        {
            // UpdateOutline wins only when the flag is set and its text is non-blank; with the
            // flag true but UpdateOutline "" the result is NavigateCondition.
            if (isOptimized && !string.IsNullOrWhiteSpace(UpdateOutline))
                return UpdateOutline;
            return NavigateCondition;
        }

        private void RegisterTextFile(object captionInstance, StateChangeEventArgs uriPosition)
        {
            // Only the Closed transition triggers disposal; other state changes leave the command
            // untouched.
            if (uriPosition.CurrentState == ConnectionState.Closed)
            {
                command?.Dispose();
                command = SymbolSettings.captionInstance;
            }
        }

        protected abstract void AllocateSolution();

        public void CleanComponent(SqliteTransaction captionInstance)
        {
            command.Transaction = captionInstance;
        }

        protected SqliteParameter CloseDialog(string captionInstance, DbType uriPosition)
        {
            // The parameter is added to the command and returned so callers can set its value
            // before each execution.
            SqliteParameter cpParameter = command.CreateParameter();

            cpParameter.DbType = uriPosition;
            cpParameter.ParameterName = captionInstance;

            command.Parameters.Add(cpParameter);
            return cpParameter;
        }

        public virtual int ExtractTemplate()
        {
            return command.ExecuteNonQuery();
        }

        public virtual ActivatorDictionary CloneFile()
        {
            return new ProcessTree(command.ExecuteReader(), this);
        }

        public object EnableDirectory()
        {
            return command.ExecuteScalar();
        }

        public void Dispose()
        {
            // Makes repeated calls, including the one from the finalizer, do nothing.
            if (isDisposed) return;

            isDisposed = true;

            command?.Dispose();
            command = SymbolSettings.captionInstance;

            GC.SuppressFinalize(this);
        }

        ~MemoryStack()
        {
            Dispose();
        }
    }
}
