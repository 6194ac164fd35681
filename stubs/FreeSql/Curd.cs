// Stand-in for FreeSql's Insert/Select/Update/Delete builders: the entity mapping and the calls the repositories make.
using FreeSql.DataAnnotations;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;

namespace FreeSql
{
    internal class ColumnInfo
    {
        public PropertyInfo Property;
        public ColumnAttribute Attr;
        public string Name => Property.Name;
        public string DbType;

        /// <summary>The value to write: the clock's time for a ServerTime column, else the property's value.</summary>
        public object ValueOf(object entity) =>
            Attr.ServerTime == DateTimeKind.Local ? DateTime.Now
            : Attr.ServerTime == DateTimeKind.Utc ? DateTime.UtcNow
            : Property.GetValue(entity);
    }

    internal class TableInfo
    {
        private static readonly ConcurrentDictionary<Type, TableInfo> s_cache = new ConcurrentDictionary<Type, TableInfo>();

        public string Name;
        public List<ColumnInfo> Columns;
        public ColumnInfo Primary;
        public IndexAttribute[] Indexes;

        /// <summary>Every public read-write property is a column unless [Column(IsIgnore = true)].</summary>
        public static TableInfo Get(Type type) => s_cache.GetOrAdd(type, t =>
        {
            var columns = t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                .Select(p => new ColumnInfo { Property = p, Attr = p.GetCustomAttribute<ColumnAttribute>() ?? new ColumnAttribute(), DbType = DbTypeOf(p.PropertyType) })
                .Where(c => !c.Attr.IsIgnore)
                .ToList();
            return new TableInfo
            {
                Name = t.GetCustomAttribute<TableAttribute>()?.Name ?? t.Name,
                Columns = columns,
                Primary = columns.FirstOrDefault(c => c.Attr.IsPrimary),
                Indexes = t.GetCustomAttributes<IndexAttribute>().ToArray(),
            };
        });

        private static string DbTypeOf(Type type)
        {
            var t = Nullable.GetUnderlyingType(type) ?? type;
            if (t == typeof(string)) return "TEXT";
            if (t == typeof(byte[])) return "BLOB";
            if (t == typeof(DateTime)) return "DATETIME";
            if (t == typeof(double) || t == typeof(float) || t == typeof(decimal)) return "REAL";
            if (t == typeof(long) || t == typeof(int) || t == typeof(short) || t == typeof(bool) || t.IsEnum) return "INTEGER";
            // Types outside this list, such as Guid, throw in this stub, whereas FreeSql maps them
            // to columns.
            throw new NotSupportedException("FreeSql stand-in: no column type for " + type);
        }

        public T Read<T>(DbDataReader r)
        {
            var entity = (T)Activator.CreateInstance(typeof(T));
            for (int i = 0; i < r.FieldCount; i++)
            {
                var column = Columns.FirstOrDefault(c => string.Equals(c.Name, r.GetName(i), StringComparison.OrdinalIgnoreCase));
                if (column == null || r.IsDBNull(i)) continue;
                var t = Nullable.GetUnderlyingType(column.Property.PropertyType) ?? column.Property.PropertyType;
                object value =
                    t == typeof(DateTime) ? r.GetDateTime(i)
                    : t == typeof(bool) ? r.GetInt64(i) != 0
                    : t.IsEnum ? Enum.ToObject(t, r.GetInt64(i))
                    : t == typeof(byte[]) ? r.GetValue(i)
                    : Convert.ChangeType(r.GetValue(i), t, CultureInfo.InvariantCulture);
                column.Property.SetValue(entity, value);
            }
            return entity;
        }

        /// <summary>The shape u => u.Prop == value (either side), with the value bound as a parameter.</summary>
        public string Condition(LambdaExpression exp, List<object> values)
        {
            if (exp.Body is BinaryExpression b && b.NodeType == ExpressionType.Equal)
            {
                var member = MemberOf(b.Left);
                var other = b.Right;
                if (member == null)
                {
                    member = MemberOf(b.Right);
                    other = b.Left;
                }
                if (member != null)
                {
                    var value = Expression.Lambda(other).Compile().DynamicInvoke();
                    if (value == null) return SqliteOrm.Q(member) + " IS NULL";
                    values.Add(value);
                    return SqliteOrm.Q(member) + " = @p" + (values.Count - 1);
                }
            }
            // Any other condition throws in this stub. FreeSql turns general expressions, such as
            // other comparisons, And, Or and method calls, into SQL.
            throw new NotSupportedException("FreeSql stand-in: Where supports only u => u.Prop == value, not " + exp);
        }

        private static string MemberOf(Expression e)
        {
            while (e is UnaryExpression u && u.NodeType == ExpressionType.Convert) e = u.Operand;
            return e is MemberExpression m && m.Expression is ParameterExpression ? m.Member.Name : null;
        }
    }

    public class InsertProvider<T1> where T1 : class
    {
        private readonly SqliteOrm _orm;
        private readonly T1 _source;
        private DbTransaction _transaction;

        internal InsertProvider(SqliteOrm orm, T1 source)
        {
            _orm = orm;
            _source = source;
        }

        public InsertProvider<T1> WithTransaction(DbTransaction transaction)
        {
            _transaction = transaction;
            return this;
        }

        /// <summary>Inserts the row (identity column left to the database) and returns the new identity value.</summary>
        public Task<long> ExecuteIdentityAsync()
        {
            var table = TableInfo.Get(typeof(T1));
            var columns = table.Columns.Where(c => !c.Attr.IsIdentity).ToList();
            var values = columns.Select(c => c.ValueOf(_source)).ToList();
            var sql = $"INSERT INTO {SqliteOrm.Q(table.Name)} ({string.Join(", ", columns.Select(c => SqliteOrm.Q(c.Name)))}) "
                + $"VALUES ({string.Join(", ", columns.Select((c, i) => "@p" + i))}); SELECT last_insert_rowid();";
            return _orm.ExecuteAsync(typeof(T1), _transaction, sql, values, async cmd => Convert.ToInt64(await cmd.ExecuteScalarAsync()));
        }
    }

    public class SelectProvider<T1> where T1 : class
    {
        private readonly SqliteOrm _orm;
        private readonly TableInfo _table = TableInfo.Get(typeof(T1));
        private readonly List<string> _where = new List<string>();
        private readonly List<object> _values = new List<object>();
        private int _limit = -1, _offset;

        internal SelectProvider(SqliteOrm orm) => _orm = orm;

        public SelectProvider<T1> Where(Expression<Func<T1, bool>> exp)
        {
            _where.Add(_table.Condition(exp, _values));
            return this;
        }

        /// <summary>pageNumber starts at 1.</summary>
        public SelectProvider<T1> Page(int pageNumber, int pageSize)
        {
            _limit = pageSize;
            _offset = Math.Max(0, pageNumber - 1) * pageSize;
            return this;
        }

        public async Task<T1> FirstAsync()
        {
            _limit = 1;
            return (await ToListAsync()).FirstOrDefault();
        }

        public Task<List<T1>> ToListAsync()
        {
            var values = new List<object>(_values) { _limit, _offset };
            var sql = $"SELECT * FROM {SqliteOrm.Q(_table.Name)}{WhereSql()} LIMIT @p{values.Count - 2} OFFSET @p{values.Count - 1}";
            return _orm.ExecuteAsync(typeof(T1), null, sql, values, async cmd =>
            {
                var list = new List<T1>();
                using (var r = await cmd.ExecuteReaderAsync())
                    while (await r.ReadAsync()) list.Add(_table.Read<T1>(r));
                return list;
            });
        }

        public Task<long> CountAsync() =>
            _orm.ExecuteAsync(typeof(T1), null, $"SELECT COUNT(*) FROM {SqliteOrm.Q(_table.Name)}{WhereSql()}", _values,
                async cmd => Convert.ToInt64(await cmd.ExecuteScalarAsync()));

        private string WhereSql() => _where.Count == 0 ? "" : " WHERE " + string.Join(" AND ", _where);
    }

    public class UpdateProvider<T1> where T1 : class
    {
        private readonly SqliteOrm _orm;
        private DbTransaction _transaction;
        private T1 _source;

        internal UpdateProvider(SqliteOrm orm) => _orm = orm;

        public UpdateProvider<T1> WithTransaction(DbTransaction transaction)
        {
            _transaction = transaction;
            return this;
        }

        public UpdateProvider<T1> SetSource(T1 source)
        {
            _source = source;
            return this;
        }

        /// <summary>Writes every updatable column of the source to the row with its primary key; returns rows changed.</summary>
        public Task<int> ExecuteAffrowsAsync()
        {
            var table = TableInfo.Get(typeof(T1));
            if (_source == null || table.Primary == null) return Task.FromResult(0);
            var columns = table.Columns.Where(c => !c.Attr.IsPrimary && c.Attr.CanUpdate).ToList();
            var values = columns.Select(c => c.ValueOf(_source)).ToList();
            values.Add(table.Primary.Property.GetValue(_source));
            var sql = $"UPDATE {SqliteOrm.Q(table.Name)} SET {string.Join(", ", columns.Select((c, i) => SqliteOrm.Q(c.Name) + " = @p" + i))} "
                + $"WHERE {SqliteOrm.Q(table.Primary.Name)} = @p{values.Count - 1}";
            return _orm.ExecuteAsync(typeof(T1), _transaction, sql, values, cmd => cmd.ExecuteNonQueryAsync());
        }
    }

    public class DeleteProvider<T1> where T1 : class
    {
        private readonly SqliteOrm _orm;
        private readonly TableInfo _table = TableInfo.Get(typeof(T1));
        private readonly List<string> _where = new List<string>();
        private readonly List<object> _values = new List<object>();
        private DbTransaction _transaction;

        internal DeleteProvider(SqliteOrm orm) => _orm = orm;

        public DeleteProvider<T1> WithTransaction(DbTransaction transaction)
        {
            _transaction = transaction;
            return this;
        }

        public DeleteProvider<T1> Where(Expression<Func<T1, bool>> exp)
        {
            _where.Add(_table.Condition(exp, _values));
            return this;
        }

        /// <summary>A raw SQL condition, such as "1=1" to name every row.</summary>
        public DeleteProvider<T1> Where(string sql)
        {
            _where.Add(sql);
            return this;
        }

        /// <summary>With no Where nothing is deleted and 0 is returned; else returns rows deleted.</summary>
        public Task<int> ExecuteAffrowsAsync() => _where.Count == 0 ? Task.FromResult(0) :
            _orm.ExecuteAsync(typeof(T1), _transaction,
                $"DELETE FROM {SqliteOrm.Q(_table.Name)} WHERE " + string.Join(" AND ", _where),
                _values, cmd => cmd.ExecuteNonQueryAsync());
    }
}
