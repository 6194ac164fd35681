using Torlavex.AI.RAG.Sqlite;

namespace Torlavex.AI.RAG
{
    public static class RAGFactoryEx
    {
        public static IRAGService CreateSqliteRAGService(this RAGFactory factory, string dbFilePath)
        {
            // The path goes into the connection string unquoted, so a path containing ';' breaks
            // parsing.
            return new RAGService_Sqlite { ConnectionString = $"Data Source={dbFilePath}" };
        }
    }
}
