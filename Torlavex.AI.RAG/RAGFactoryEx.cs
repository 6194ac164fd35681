using Microsoft.Data.Sqlite;
using Torlavex.AI.RAG.Sqlite;

namespace Torlavex.AI.RAG
{
    public static class RAGFactoryEx
    {
        public static IRAGService CreateSqliteRAGService(this RAGFactory factory, string dbFilePath)
        {
            // The builder quotes the path, so a path containing ';' or '=' stays one value.
            return new RAGService_Sqlite { ConnectionString = new SqliteConnectionStringBuilder { DataSource = dbFilePath }.ToString() };
        }
    }
}
