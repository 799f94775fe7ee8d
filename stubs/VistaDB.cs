// Stand-in for VistaDB (VistaDB.Provider), which can't be had here: the ADO.NET classes the code
// calls, handed on to SQLite (Mono.Data.Sqlite). "Data Source='file.vdb5'" is a SQLite file. The
// few T-SQL forms the code's own queries use and SQLite lacks (TOP n, dbo.) are translated, and
// integer results come back as Int32 as VistaDB gives them.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace VistaDB
{
    public enum VistaDBType { NVarChar, Bit }
}

namespace VistaDB.Provider
{
    public sealed class VistaDBConnection : DbConnection
    {
        internal readonly SqliteConnection Inner = new SqliteConnection();
        string connectionString = "";

        public VistaDBConnection() { }
        public VistaDBConnection(string connectionString) { ConnectionString = connectionString; }

        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                var b = new DbConnectionStringBuilder { ConnectionString = value ?? "" };
                string file = b.ContainsKey("Data Source") ? Convert.ToString(b["Data Source"]) : "";
                // VistaDB gives the connection string back in its own form, the path in double quotes.
                connectionString = value == null || value == "" ? "" : "Data Source=\"" + file + "\"";
                if (Path.DirectorySeparatorChar == '/') file = file.Replace('\\', '/');
                // Only Data Source is passed on; any other key, such as a password or open mode
                // VistaDB would use, is dropped. FailIfMissing makes Open throw when the file is
                // absent.
                Inner.ConnectionString = "Data Source=" + file + ";Version=3;FailIfMissing=True";
            }
        }

        public override string Database => "";
        public override string DataSource => Inner.DataSource;
        public override string ServerVersion => "VistaDB stand-in (SQLite " + Inner.ServerVersion + ")";
        public override ConnectionState State => Inner.State;
        public override void ChangeDatabase(string databaseName) { }
        public override void Close() => Inner.Close();
        /// <summary>Opening an open connection leaves it open, as VistaDB does.</summary>
        public override void Open() { if (Inner.State != ConnectionState.Open) Inner.Open(); }
        /// <summary>
        /// Transactions here are SQLite's own objects, not the VistaDBTransaction instances VistaDB
        /// returns, and the command's Transaction setter casts back to SqliteTransaction.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => Inner.BeginTransaction(isolationLevel);
        public new VistaDBCommand CreateCommand() => new VistaDBCommand("", this);
        protected override DbCommand CreateDbCommand() => CreateCommand();
        protected override void Dispose(bool disposing) { if (disposing) Inner.Dispose(); base.Dispose(disposing); }
    }

    public sealed class VistaDBCommand : DbCommand
    {
        internal readonly SqliteCommand Inner = new SqliteCommand();
        VistaDBConnection connection;
        string commandText = "";
        readonly VistaDBParameterCollection parameters;

        public VistaDBCommand() { parameters = new VistaDBParameterCollection(Inner.Parameters); }
        public VistaDBCommand(string commandText) : this() { CommandText = commandText; }
        public VistaDBCommand(string commandText, VistaDBConnection connection) : this(commandText) { Connection = connection; }

        public override string CommandText
        {
            get { return commandText; }
            set { commandText = value ?? ""; Inner.CommandText = Translate(commandText); }
        }

        /// <summary>T-SQL forms SQLite lacks: "TOP n" becomes "LIMIT n" at the end, "dbo." goes.</summary>
        internal static string Translate(string sql)
        {
            sql = Regex.Replace(sql, @"\bdbo\.", "", RegexOptions.IgnoreCase);
            var top = new Regex(@"\bselect\s+top\s*\(?\s*(\d+)\s*\)?", RegexOptions.IgnoreCase);
            var m = top.Match(sql);
            if (m.Success)
                sql = top.Replace(sql, "SELECT ", 1).TrimEnd().TrimEnd(';') + " LIMIT " + m.Groups[1].Value;
            return sql;
        }

        public new VistaDBConnection Connection
        {
            get { return connection; }
            set { connection = value; Inner.Connection = value?.Inner; }
        }
        protected override DbConnection DbConnection { get { return connection; } set { Connection = (VistaDBConnection)value; } }
        public new VistaDBParameterCollection Parameters => parameters;
        protected override DbParameterCollection DbParameterCollection => parameters;
        protected override DbTransaction DbTransaction { get { return Inner.Transaction; } set { Inner.Transaction = (SqliteTransaction)value; } }
        public override int CommandTimeout { get { return Inner.CommandTimeout; } set { Inner.CommandTimeout = value; } }
        /// <summary>
        /// CommandType is stored but never given to the SQLite command, so the text is always run
        /// as SQL, even when StoredProcedure is set.
        /// </summary>
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get { return Inner.UpdatedRowSource; } set { Inner.UpdatedRowSource = value; } }
        public override void Cancel() => Inner.Cancel();
        public override void Prepare() { }
        /// <summary>
        /// New parameters are SqliteParameter objects, not the VistaDBParameter objects VistaDB
        /// creates.
        /// </summary>
        protected override DbParameter CreateDbParameter() => Inner.CreateParameter();
        public override int ExecuteNonQuery() => Inner.ExecuteNonQuery();
        public override object ExecuteScalar() => AsInt32(Inner.ExecuteScalar());
        public new VistaDBDataReader ExecuteReader() => new VistaDBDataReader(Inner.ExecuteReader());
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => new VistaDBDataReader(Inner.ExecuteReader(behavior));
        protected override void Dispose(bool disposing) { if (disposing) Inner.Dispose(); base.Dispose(disposing); }

        internal static object AsInt32(object value)
        {
            if (value is long l && l >= int.MinValue && l <= int.MaxValue) return (int)l;
            return value;
        }
    }

    public sealed class VistaDBParameterCollection : DbParameterCollection
    {
        readonly SqliteParameterCollection inner;
        internal VistaDBParameterCollection(SqliteParameterCollection inner) { this.inner = inner; }

        public DbParameter AddWithValue(string parameterName, object value) => inner.AddWithValue(parameterName, value);
        public DbParameter Add(string parameterName, VistaDB.VistaDBType type, int size = 0)
        {
            var p = new SqliteParameter(parameterName, type == VistaDB.VistaDBType.Bit ? DbType.Boolean : DbType.String, size);
            inner.Add(p);
            return p;
        }
        public new DbParameter this[string parameterName] { get => inner[parameterName]; set => inner[parameterName] = (SqliteParameter)value; }
        public new DbParameter this[int index] { get => inner[index]; set => inner[index] = (SqliteParameter)value; }

        public override int Count => inner.Count;
        public override object SyncRoot => inner.SyncRoot;
        public override bool IsFixedSize => false;
        public override bool IsReadOnly => false;
        public override bool IsSynchronized => false;
        public override int Add(object value) => inner.Add(value);
        public override void AddRange(Array values) => inner.AddRange(values);
        public override void Clear() => inner.Clear();
        public override bool Contains(object value) => inner.Contains(value);
        public override bool Contains(string value) => inner.Contains(value);
        public override void CopyTo(Array array, int index) => inner.CopyTo(array, index);
        public override IEnumerator GetEnumerator() => inner.GetEnumerator();
        public override int IndexOf(object value) => inner.IndexOf(value);
        public override int IndexOf(string parameterName) => inner.IndexOf(parameterName);
        public override void Insert(int index, object value) => inner.Insert(index, value);
        public override void Remove(object value) => inner.Remove(value);
        public override void RemoveAt(int index) => inner.RemoveAt(index);
        public override void RemoveAt(string parameterName) => inner.RemoveAt(parameterName);
        protected override DbParameter GetParameter(int index) => inner[index];
        protected override DbParameter GetParameter(string parameterName) => inner[parameterName];
        protected override void SetParameter(int index, DbParameter value) => inner[index] = (SqliteParameter)value;
        protected override void SetParameter(string parameterName, DbParameter value) => inner[parameterName] = (SqliteParameter)value;
    }

    public sealed class VistaDBDataReader : DbDataReader
    {
        readonly DbDataReader inner;
        internal VistaDBDataReader(DbDataReader inner) { this.inner = inner; }

        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override int Depth => inner.Depth;
        public override int FieldCount => inner.FieldCount;
        public override bool HasRows => inner.HasRows;
        public override bool IsClosed => inner.IsClosed;
        public override int RecordsAffected => inner.RecordsAffected;
        public override bool GetBoolean(int ordinal) => Convert.ToBoolean(inner.GetValue(ordinal));
        public override byte GetByte(int ordinal) => inner.GetByte(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => inner.GetChar(ordinal);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override string GetDataTypeName(int ordinal) => inner.GetDataTypeName(ordinal);
        public override DateTime GetDateTime(int ordinal) => inner.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => Convert.ToDecimal(inner.GetValue(ordinal));
        public override double GetDouble(int ordinal) => Convert.ToDouble(inner.GetValue(ordinal));
        public override Type GetFieldType(int ordinal) => inner.GetFieldType(ordinal) == typeof(long) ? typeof(int) : inner.GetFieldType(ordinal);
        public override float GetFloat(int ordinal) => Convert.ToSingle(inner.GetValue(ordinal));
        public override Guid GetGuid(int ordinal) => inner.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => Convert.ToInt16(inner.GetValue(ordinal));
        public override int GetInt32(int ordinal) => Convert.ToInt32(inner.GetValue(ordinal));
        public override long GetInt64(int ordinal) => Convert.ToInt64(inner.GetValue(ordinal));
        public override string GetName(int ordinal) => inner.GetName(ordinal);
        public override int GetOrdinal(string name) => inner.GetOrdinal(name);
        public override string GetString(int ordinal) => Convert.ToString(inner.GetValue(ordinal));
        public override object GetValue(int ordinal) => VistaDBCommand.AsInt32(inner.GetValue(ordinal));
        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++) values[i] = GetValue(i);
            return n;
        }
        public override bool IsDBNull(int ordinal) => inner.IsDBNull(ordinal);
        public override bool NextResult() => inner.NextResult();
        public override bool Read() => inner.Read();
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);
        public override DataTable GetSchemaTable()
        {
            var t = inner.GetSchemaTable();
            if (t == null) return null;
            foreach (DataRow r in t.Rows)
                if ((r["DataType"] as Type) == typeof(long)) r["DataType"] = typeof(int);
            return t;
        }
        public override void Close() => inner.Close();
        protected override void Dispose(bool disposing) { if (disposing) inner.Dispose(); base.Dispose(disposing); }
    }

    public sealed class VistaDBDataAdapter : DbDataAdapter
    {
        public VistaDBDataAdapter() { }
        public VistaDBDataAdapter(VistaDBCommand selectCommand) { SelectCommand = selectCommand; }
        public VistaDBDataAdapter(string selectCommandText, VistaDBConnection connection) { SelectCommand = new VistaDBCommand(selectCommandText, connection); }
        public VistaDBDataAdapter(string selectCommandText, string connectionString) : this(selectCommandText, new VistaDBConnection(connectionString)) { }

        public new VistaDBCommand SelectCommand { get => (VistaDBCommand)base.SelectCommand; set => base.SelectCommand = value; }
        public new VistaDBCommand InsertCommand { get => (VistaDBCommand)base.InsertCommand; set => base.InsertCommand = value; }
        public new VistaDBCommand UpdateCommand { get => (VistaDBCommand)base.UpdateCommand; set => base.UpdateCommand = value; }
        public new VistaDBCommand DeleteCommand { get => (VistaDBCommand)base.DeleteCommand; set => base.DeleteCommand = value; }
        public event EventHandler<RowUpdatingEventArgs> RowUpdating;
        protected override void OnRowUpdating(RowUpdatingEventArgs value) => RowUpdating?.Invoke(this, value);
    }

    public sealed class VistaDBCommandBuilder : DbCommandBuilder
    {
        public VistaDBCommandBuilder(VistaDBDataAdapter adapter)
        {
            QuotePrefix = "[";
            QuoteSuffix = "]";
            DataAdapter = adapter;
        }

        public new VistaDBCommand GetInsertCommand() => (VistaDBCommand)base.GetInsertCommand();
        public new VistaDBCommand GetUpdateCommand() => (VistaDBCommand)base.GetUpdateCommand();
        public new VistaDBCommand GetDeleteCommand() => (VistaDBCommand)base.GetDeleteCommand();

        protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause) { }
        protected override string GetParameterName(int parameterOrdinal) => "@p" + parameterOrdinal;
        protected override string GetParameterName(string parameterName) => "@" + parameterName;
        protected override string GetParameterPlaceholder(int parameterOrdinal) => "@p" + parameterOrdinal;
        protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
        {
            var a = (VistaDBDataAdapter)adapter;
            if (a == DataAdapter) a.RowUpdating -= Updating; else a.RowUpdating += Updating;
        }
        void Updating(object sender, RowUpdatingEventArgs e) => RowUpdatingHandler(e);
    }
}
