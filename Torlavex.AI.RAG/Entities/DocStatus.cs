namespace Torlavex.AI.RAG.Entities
{
    /// <summary>
    /// 文档状态（以 INTEGER 存储）。界面使用的名称是同一状态的别名。
    /// </summary>
    public enum DocStatus
    {
        /// <summary>
        /// 等待向量化
        /// </summary>
        Wait = 0,
        NoConvert = Wait,

        /// <summary>
        /// 向量化中
        /// </summary>
        Embedding = 1,
        Vectorizing = Embedding,
        Converting = Embedding,

        /// <summary>
        /// 向量化完成
        /// </summary>
        Completed = 2,
        Vectorized = Completed,
        ConvertSucceed = Completed,

        /// <summary>
        /// 向量化失败
        /// </summary>
        Failed = 3,
    }
}
