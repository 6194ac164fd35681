namespace Torlavex.AI.RAG
{
    /// <summary>
    /// 知识库服务工厂，具体的存储由扩展方法提供（如 CreateSqliteRAGService）
    /// </summary>
    public class RAGFactory
    {
    }
}
