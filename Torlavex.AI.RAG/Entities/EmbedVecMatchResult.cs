namespace Torlavex.AI.RAG.Entities
{
    /// <summary>
    /// 向量匹配结果（查询向量存储表，不含向量本身）
    /// </summary>
    public class EmbedVecMatchResult
    {
        public string Id { get; set; }

        /// <summary>
        /// 文本内容
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 原始文档ID
        /// </summary>
        public string DocId { get; set; }

        public int DocOffsetStart { get; set; }

        public int DocOffsetEnd { get; set; }

        /// <summary>
        /// vec0 的距离：向量表未指定 distance_metric，为 L2 距离
        /// </summary>
        public double Distance { get; set; }

        /// <summary>
        /// 余弦相似度：归一化向量下 cos = 1 - d²/2
        /// </summary>
        [NotColumn]
        public double Similarity => 1 - Distance * Distance / 2;
    }
}
