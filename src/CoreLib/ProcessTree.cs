namespace CoreLib
{
    using System;
    using System.Collections;
    using System.Data;
    using System.Data.Common;

    using Microsoft.Data.Sqlite;

    /// <summary>SQLite data reader class.</summary>
    public class ProcessTree : ActivatorDictionary, IDataReader, IDisposable, IDataRecord, IEnumerable
    {
        /// <summary>
        /// Every member forwards through the DbDataReader surface. Its members are virtual, so the
        /// SqliteDataReader overrides still run.
        /// </summary>
        private readonly SqliteDataReader reader;
        private readonly MemoryStack query;

        /// <summary>Initialize a new instance of the <see cref="ProcessTree"/> class.</summary>
        /// <param name="reader">The raw data reader.</param>
        /// <param name="query">The query to track.</param>
        public ProcessTree(SqliteDataReader reader, MemoryStack query)
        {
            // Neither argument is checked, so a null reader fails only at the first forwarded
            // call.
            this.reader = reader;
            // query is only held here; Dispose and Close act on the reader alone.
            this.query = query;
        }

        /// <summary>Gets a value indicating whether the data reader has rows.</summary>
        public bool NavigateCondition
        {
            get
            {
                // This does not move the cursor and can be true before the first Read.
                return ((DbDataReader)this.reader).HasRows;
            }
        }

        /// <inheritdoc />
        public bool GetBoolean(int i)
        {
            return ((DbDataReader)this.reader).GetBoolean(i);
        }

        /// <inheritdoc />
        public byte GetByte(int i)
        {
            return ((DbDataReader)this.reader).GetByte(i);
        }

        /// <inheritdoc />
        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            // Passing a null buffer returns the field's length in bytes instead of copying
            // anything.
            return ((DbDataReader)this.reader).GetBytes(i, fieldOffset, buffer, bufferoffset, length);
        }

        /// <inheritdoc />
        public char GetChar(int i)
        {
            return ((DbDataReader)this.reader).GetChar(i);
        }

        /// <inheritdoc />
        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            return ((DbDataReader)this.reader).GetChars(i, fieldoffset, buffer, bufferoffset, length);
        }

        /// <inheritdoc />
        public IDataReader GetData(int i)
        {
            return ((DbDataReader)this.reader).GetData(i);
        }

        /// <inheritdoc />
        public string GetDataTypeName(int i)
        {
            return ((DbDataReader)this.reader).GetDataTypeName(i);
        }

        /// <inheritdoc />
        public DateTime GetDateTime(int i)
        {
            // SQLite has no date column type, so the value is parsed from the stored text or
            // number.
            return ((DbDataReader)this.reader).GetDateTime(i);
        }

        /// <inheritdoc />
        public decimal GetDecimal(int i)
        {
            return ((DbDataReader)this.reader).GetDecimal(i);
        }

        /// <inheritdoc />
        public double GetDouble(int i)
        {
            return ((DbDataReader)this.reader).GetDouble(i);
        }

        /// <inheritdoc />
        public Type GetFieldType(int i)
        {
            return ((DbDataReader)this.reader).GetFieldType(i);
        }

        /// <inheritdoc />
        public float GetFloat(int i)
        {
            return ((DbDataReader)this.reader).GetFloat(i);
        }

        /// <inheritdoc />
        public Guid GetGuid(int i)
        {
            return ((DbDataReader)this.reader).GetGuid(i);
        }

        /// <inheritdoc />
        public short GetInt16(int i)
        {
            return ((DbDataReader)this.reader).GetInt16(i);
        }

        /// <inheritdoc />
        public int GetInt32(int i)
        {
            return ((DbDataReader)this.reader).GetInt32(i);
        }

        /// <inheritdoc />
        public long GetInt64(int i)
        {
            return ((DbDataReader)this.reader).GetInt64(i);
        }

        /// <inheritdoc />
        public string GetName(int i)
        {
            return ((DbDataReader)this.reader).GetName(i);
        }

        /// <inheritdoc />
        public int GetOrdinal(string name)
        {
            return ((DbDataReader)this.reader).GetOrdinal(name);
        }

        /// <inheritdoc />
        public string GetString(int i)
        {
            return ((DbDataReader)this.reader).GetString(i);
        }

        /// <inheritdoc />
        public object GetValue(int i)
        {
            return ((DbDataReader)this.reader).GetValue(i);
        }

        /// <inheritdoc />
        public int GetValues(object[] values)
        {
            return ((DbDataReader)this.reader).GetValues(values);
        }

        /// <inheritdoc />
        public bool IsDBNull(int i)
        {
            // Typed getters expect a value, so test nullable columns here first.
            return ((DbDataReader)this.reader).IsDBNull(i);
        }

        /// <inheritdoc />
        public int FieldCount
        {
            get
            {
                return ((DbDataReader)this.reader).FieldCount;
            }
        }

        /// <inheritdoc />
        public object this[int i]
        {
            get
            {
                return ((DbDataReader)this.reader)[i];
            }
        }

        /// <inheritdoc />
        public object this[string name]
        {
            get
            {
                return ((DbDataReader)this.reader)[name];
            }
        }

        /// <inheritdoc />
        public void Close()
        {
            ((DbDataReader)this.reader).Close();
        }

        /// <inheritdoc />
        public DataTable GetSchemaTable()
        {
            return ((DbDataReader)this.reader).GetSchemaTable();
        }

        /// <inheritdoc />
        public bool NextResult()
        {
            return ((DbDataReader)this.reader).NextResult();
        }

        /// <inheritdoc />
        public bool Read()
        {
            // Column getters are valid only after this returns true; false means the cursor is
            // past the last row.
            return ((DbDataReader)this.reader).Read();
        }

        /// <inheritdoc />
        public int Depth
        {
            get
            {
                return ((DbDataReader)this.reader).Depth;
            }
        }

        /// <inheritdoc />
        public bool IsClosed
        {
            get
            {
                return ((DbDataReader)this.reader).IsClosed;
            }
        }

        /// <inheritdoc />
        public int RecordsAffected
        {
            get
            {
                return ((DbDataReader)this.reader).RecordsAffected;
            }
        }

        /// <inheritdoc />
        public IEnumerator GetEnumerator()
        {
            // Enumerating advances this same reader, so rows already passed by Read are not
            // returned again.
            return ((DbDataReader)this.reader).GetEnumerator();
        }

        /// <inheritdoc />
        public void Dispose()
        {
            ((DbDataReader)this.reader).Dispose();
        }
    }
}
