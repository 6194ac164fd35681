// Stand-in for FreeSql (IFreeSql, FreeSqlBuilder, Ado, CodeFirst): a small ORM on Microsoft.Data.Sqlite with the
// members DeepSeekDeploy.DataDB and its callers use. A call without a transaction runs on its own connection; with a
// transaction it runs on that transaction's connection. Values always go as parameters.
using FreeSql;
using FreeSql.Internal.ObjectPool;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

public interface IFreeSql
{
    AdoProvider Ado { get; }
    CodeFirstProvider CodeFirst { get; }
    InsertProvider<T1> Insert<T1>(T1 source) where T1 : class;
    SelectProvider<T1> Select<T1>() where T1 : class;
    UpdateProvider<T1> Update<T1>() where T1 : class;
    DeleteProvider<T1> Delete<T1>() where T1 : class;
}

namespace FreeSql
{
    public enum DataType
    {
        Sqlite,
    }

    public class FreeSqlBuilder
    {
        private string _connectionString;
        private bool _autoSync;
        private Action<DbCommand> _monitor;

        /// <summary>
        /// dataType is ignored, so the store is always SQLite. FreeSql chooses its database
        /// provider from this argument.
        /// </summary>
        public FreeSqlBuilder UseConnectionString(DataType dataType, string connectionString)
        {
            _connectionString = connectionString;
            return this;
        }

        /// <summary>true: a table is created or updated on first use of its entity.</summary>
        public FreeSqlBuilder UseAutoSyncStructure(bool value)
        {
            _autoSync = value;
            return this;
        }

        /// <summary>Called with each command before it runs.</summary>
        public FreeSqlBuilder UseMonitorCommand(Action<DbCommand> executing)
        {
            _monitor = executing;
            return this;
        }

        public IFreeSql Build()
        {
            // A relative file is fixed here against the working folder of Build, as later opens would otherwise
            // follow the working folder of the moment.
            var csb = new SqliteConnectionStringBuilder(_connectionString);
            if (csb.Mode != SqliteOpenMode.Memory && csb.DataSource != ":memory:" && csb.DataSource.Length > 0)
                csb.DataSource = Path.GetFullPath(csb.DataSource);
            return new SqliteOrm(csb.ToString(), _autoSync, _monitor);
        }
    }

    public class AdoProvider
    {
        private readonly SqliteOrm _orm;

        internal AdoProvider(SqliteOrm orm)
        {
            _orm = orm;
            // Closing gives the connection back to Microsoft.Data.Sqlite's pool.
            MasterPool = new ObjectPool<DbConnection>(orm.Open, c => c.Dispose());
        }

        public ObjectPool<DbConnection> MasterPool { get; }

        public bool ExecuteConnectTest()
        {
            try
            {
                using (var conn = _orm.Open())
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT 1";
                    return Convert.ToInt64(cmd.ExecuteScalar()) == 1;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class CodeFirstProvider
    {
        private readonly SqliteOrm _orm;
        internal CodeFirstProvider(SqliteOrm orm) => _orm = orm;

        /// <summary>Creates the table, adds columns it lacks, and creates its indexes.</summary>
        public void SyncStructure<TEntity>() => _orm.Sync(typeof(TEntity));
    }

    internal class SqliteOrm : IFreeSql
    {
        private readonly string _connectionString;
        private readonly bool _autoSync;
        private readonly Action<DbCommand> _monitor;
        private readonly ConcurrentDictionary<Type, bool> _synced = new ConcurrentDictionary<Type, bool>();

        public SqliteOrm(string connectionString, bool autoSync, Action<DbCommand> monitor)
        {
            _connectionString = connectionString;
            _autoSync = autoSync;
            _monitor = monitor;
            Ado = new AdoProvider(this);
            CodeFirst = new CodeFirstProvider(this);
        }

        public AdoProvider Ado { get; }
        public CodeFirstProvider CodeFirst { get; }
        public InsertProvider<T1> Insert<T1>(T1 source) where T1 : class => new InsertProvider<T1>(this, source);
        public SelectProvider<T1> Select<T1>() where T1 : class => new SelectProvider<T1>(this);
        public UpdateProvider<T1> Update<T1>() where T1 : class => new UpdateProvider<T1>(this);
        public DeleteProvider<T1> Delete<T1>() where T1 : class => new DeleteProvider<T1>(this);

        internal DbConnection Open()
        {
            var conn = new SqliteConnection(_connectionString);
            conn.Open();
            return conn;
        }

        internal void Sync(Type type)
        {
            var table = TableInfo.Get(type);
            using (var conn = Open())
            {
                var sql = new List<string>
                {
                    $"CREATE TABLE IF NOT EXISTS {Q(table.Name)} (" + string.Join(", ", table.Columns.Select(c => Q(c.Name) + " " + c.DbType
                        + (c.Attr.IsPrimary ? " PRIMARY KEY" + (c.Attr.IsIdentity ? " AUTOINCREMENT" : "") : ""))) + ")"
                };
                var existing = new List<string>();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = $"PRAGMA table_info({Q(table.Name)})";
                    using (var r = cmd.ExecuteReader())
                        while (r.Read()) existing.Add(r.GetString(1));
                }
                if (existing.Count > 0)
                    sql.AddRange(table.Columns.Where(c => !existing.Contains(c.Name, StringComparer.OrdinalIgnoreCase))
                        .Select(c => $"ALTER TABLE {Q(table.Name)} ADD COLUMN {Q(c.Name)} {c.DbType}"));
                sql.AddRange(table.Indexes.Select(i => $"CREATE {(i.IsUnique ? "UNIQUE " : "")}INDEX IF NOT EXISTS {Q(i.Name)} ON {Q(table.Name)} ("
                    + string.Join(", ", i.Fields.Split(',').Select(f => Q(f.Trim()))) + ")"));
                foreach (var s in sql)
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = s;
                        _monitor?.Invoke(cmd);
                        cmd.ExecuteNonQuery();
                    }
            }
            _synced[type] = true;
        }

        internal static string Q(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        /// <summary>Runs sql with values bound as @p0, @p1...; on the transaction's connection, or else on its own.</summary>
        internal async Task<TResult> ExecuteAsync<TResult>(Type entity, DbTransaction transaction, string sql, List<object> values, Func<DbCommand, Task<TResult>> run)
        {
            if (_autoSync && !_synced.ContainsKey(entity)) Sync(entity);
            var own = transaction == null ? Open() : null;
            try
            {
                using (var cmd = (own ?? transaction.Connection).CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.Transaction = transaction;
                    for (int i = 0; i < values.Count; i++)
                    {
                        var p = cmd.CreateParameter();
                        p.ParameterName = "@p" + i;
                        p.Value = values[i] == null ? DBNull.Value : values[i] is Enum ? Convert.ToInt64(values[i]) : values[i];
                        cmd.Parameters.Add(p);
                    }
                    _monitor?.Invoke(cmd);
                    return await run(cmd);
                }
            }
            finally
            {
                own?.Dispose();
            }
        }
    }
}
