using System;

namespace Torlavex.AI.RAG.Entities
{
    /// <summary>
    /// 实体基类：主键与创建/修改时间（毫秒）
    /// </summary>
    public abstract class EntityBase
    {
        public string Id { get; set; }

        /// <summary>
        /// 创建时间（毫秒）
        /// </summary>
        public long CreationTime { get; set; }

        /// <summary>
        /// 修改时间（毫秒）
        /// </summary>
        public long ModifyTime { get; set; }

        /// <summary>
        /// 刷新修改时间
        /// </summary>
        public void NewModifyTime()
        {
            ModifyTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
        }
    }

    /// <summary>
    /// 标记不是数据表列的属性
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NotColumnAttribute : Attribute
    {
    }
}
