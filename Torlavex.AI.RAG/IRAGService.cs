using Torlavex.AI.RAG.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Torlavex.AI.RAG
{
    /// <summary>
    /// 知识库服务
    /// </summary>
    public interface IRAGService
    {
        /// <summary>
        /// 初始化数据服务
        /// </summary>
        Task InitAsync();

        /// <summary>
        /// 添加知识库（向量维度由模型探测得出）
        /// </summary>
        Task AddRepository(Repository repository);

        /// <summary>
        /// 获取知识库列表
        /// </summary>
        Task<Repository[]> GetRepositories();

        /// <summary>
        /// 删除知识库（连同文档与向量表）
        /// </summary>
        Task DeleteRepositoryAsync(string id);

        /// <summary>
        /// 添加文档
        /// </summary>
        Task AddDocAsync(Doc doc);

        /// <summary>
        /// 查询知识库下的文档
        /// </summary>
        Task<Doc[]> GetDocsAsync(string repositoryId);

        /// <summary>
        /// 删除文档（连同其向量）
        /// </summary>
        Task DeleteDocAsync(string id);

        /// <summary>
        /// 提取文档内容的嵌入，每个状态发生改变后回调 onSucceed
        /// </summary>
        Task DocEmbeddingAsync(string docId, Action<string, DocStatus> onSucceed = null);

        /// <summary>
        /// 向量匹配，按相似度从高到低
        /// </summary>
        Task<IEnumerable<EmbedVecMatchResult>> MatchEmbedAsync(string repositoryId, string text, int limit);

        /// <summary>
        /// 释放知识库推理资源
        /// </summary>
        Task FreeAsync(string repositoryId);
    }
}
