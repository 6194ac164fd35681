// Stand-in for FreeSql.DataAnnotations: the Table, Column and Index attributes the entities set.
using System;

namespace FreeSql.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ColumnAttribute : Attribute
    {
        public bool IsPrimary { get; set; }
        public bool IsIdentity { get; set; }
        public bool IsIgnore { get; set; }
        /// <summary>false keeps the column out of UPDATE.</summary>
        public bool CanUpdate { get; set; } = true;
        /// <summary>Local or Utc: the column takes the clock's time on insert (and on update when CanUpdate).</summary>
        public DateTimeKind ServerTime { get; set; } = DateTimeKind.Unspecified;
    }

    /// <summary>fields: column names separated by commas.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IndexAttribute : Attribute
    {
        public IndexAttribute(string name, string fields, bool isUnique = false)
        {
            Name = name;
            Fields = fields;
            IsUnique = isUnique;
        }
        public string Name { get; }
        public string Fields { get; }
        public bool IsUnique { get; }
    }
}
