namespace Torlavex.AI.RAG.Entities
{
    /// <summary>
    /// 向量存储表的一行：文档的一个文本块及其向量
    /// </summary>
    public class EmbedVec : EntityBase
    {
        /// <summary>
        /// 文本内容
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 向量（float32 小端 BLOB，见 Utils.ToBlob）
        /// </summary>
        public byte[] Embedding { get; set; }

        /// <summary>
        /// 原始文档ID
        /// </summary>
        public string DocId { get; set; }

        /// <summary>
        /// 在原始文档中的位置 起始字符索引
        /// </summary>
        public int DocOffsetStart { get; set; }

        /// <summary>
        /// 在原始文档中的位置 结束字符索引
        /// </summary>
        public int DocOffsetEnd { get; set; }
    }
}
