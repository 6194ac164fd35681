using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Torlavex.AI.RAG.Entities
{
    /// <summary>
    /// 实体与 SQL 的对应：列名为属性名的 snake_case，占位符为 @属性名，表名为带引号的标识符。
    /// 值一律作为参数传入，SQL 中只拼接表名、列名与调用方给出的条件。
    /// </summary>
    public static class EntityEx
    {
        private static readonly ConcurrentDictionary<Type, PropertyInfo[]> Columns = new ConcurrentDictionary<Type, PropertyInfo[]>();

        /// <summary>
        /// 初始化新实体：生成ID，创建/修改时间取当前时间
        /// </summary>
        public static T Init<T>(this T entity) where T : EntityBase
        {
            // The "N" format gives 32 hex digits with no hyphens.
            entity.Id = Guid.NewGuid().ToString("N");
            entity.NewModifyTime();
            // The creation time is copied from the modify time, so both are equal on a new entity.
            entity.CreationTime = entity.ModifyTime;
            return entity;
        }

        /// <summary>
        /// 表名（带引号）：给出 name 时用 name（如知识库的 EmbedName），否则为类型名的 snake_case
        /// </summary>
        public static string GetTableName<T>(string name = null)
        {
            return Quote(string.IsNullOrEmpty(name) ? ToSnakeCase(typeof(T).Name) : name);
        }

        public static string ToQuerySql<T>(string where = null, string name = null)
        {
            // Each column is aliased back to its property name so results map onto properties,
            // e.g. "doc_offset_start" AS "DocOffsetStart".
            string columns = string.Join(", ", GetColumns<T>().Select(p => $"{Quote(ToSnakeCase(p.Name))} AS {Quote(p.Name)}"));
            return $"SELECT {columns} FROM {GetTableName<T>(name)}{Where(where)}";
        }

        public static string ToInsertSql<T>(T entity)
        {
            // The entity only selects T. Its values are not read here and must be bound as
            // @-parameters by the caller.
            return ToInsertSql<T>((string)null);
        }

        public static string ToInsertSql<T>(string name)
        {
            var props = GetColumns<T>();
            string columns = string.Join(", ", props.Select(p => Quote(ToSnakeCase(p.Name))));
            string values = string.Join(", ", props.Select(p => "@" + p.Name));
            return $"INSERT INTO {GetTableName<T>(name)} ({columns}) VALUES ({values})";
        }

        /// <summary>
        /// 更新除 Id 外的所有列
        /// </summary>
        public static string ToUpdateSql<T>(string where, string name = null)
        {
            // Id is never in the SET list. A null or blank where leaves out WHERE, which updates
            // every row.
            string sets = string.Join(", ", GetColumns<T>().Where(p => p.Name != "Id").Select(p => $"{Quote(ToSnakeCase(p.Name))} = @{p.Name}"));
            return $"UPDATE {GetTableName<T>(name)} SET {sets}{Where(where)}";
        }

        public static string ToDeleteSql<T>(string where, string name = null)
        {
            return $"DELETE FROM {GetTableName<T>(name)}{Where(where)}";
        }

        private static string Where(string where)
        {
            return string.IsNullOrWhiteSpace(where) ? "" : " WHERE " + where;
        }

        private static PropertyInfo[] GetColumns<T>()
        {
            // This is cached per type. A column is any public instance property that is readable,
            // writable and not marked NotColumn.
            return Columns.GetOrAdd(typeof(T), t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetCustomAttribute<NotColumnAttribute>() == null)
                .ToArray());
        }

        private static string Quote(string identifier)
        {
            // Embedded quotes are doubled, so a"b becomes "a""b".
            return "\"" + identifier.Replace("\"", "\"\"") + "\"";
        }

        private static string ToSnakeCase(string name)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                // An underscore goes before every upper-case letter after the first:
                // DocOffsetStart gives doc_offset_start, and ID gives i_d.
                if (char.IsUpper(name[i]) && i > 0) { sb.Append('_'); }
                sb.Append(char.ToLowerInvariant(name[i]));
            }
            return sb.ToString();
        }
    }
}
