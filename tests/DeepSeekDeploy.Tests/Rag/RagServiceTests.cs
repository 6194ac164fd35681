using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Torlavex.AI.RAG;
using Torlavex.AI.RAG.Entities;
using Torlavex.AI.RAG.Models;
using Torlavex.AI.RAG.Sqlite;
using Xunit;

namespace DeepSeekDeploy.Tests.Rag
{
    public class RagServiceTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own database file.
        /// </summary>
        private readonly string _dbFile = Path.Combine(Path.GetTempPath(), "rag-" + Guid.NewGuid().ToString("N") + ".db");

        public void Dispose()
        {
            // Pooled connections keep the file open. The pools are cleared first so the delete can
            // succeed, and the delete is best effort.
            SqliteConnection.ClearAllPools();
            try { File.Delete(_dbFile); } catch { }
        }

        private async Task<IRAGService> NewServiceAsync()
        {
            IRAGService service = new RAGFactory().CreateSqliteRAGService(_dbFile);
            await service.InitAsync();
            return service;
        }

        // Built the way RepositoryListViewModel.AddRepositoryMethod builds it, the embeddings URL
        // pointing at the stand-in.
        private static Repository NewRepository(string name, string embeddingsUrl)
        {
            string startupPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            ModelConfig modelConfig = new ModelConfig()
            {
                TextTokenSpliterConfigInstance = new SimpleTextTokenSpliterConfig() { MaxTokens = 450, OverlapTokens = 50 },
                TokenizerConfigInstance = new HuggingFaceTokenizerConfig() { ModelFile = Path.Combine(startupPath, "tokenizers", "multilingual-e5-large-tokenizer.json") },
                VectorizerConfigInstance = new OpenAITextVectorizerConfig() { Model = "intfloat-multilingual-e5-large-instruct", ApiUrl = embeddingsUrl },
            };
            // EmbedName names the vector table. Two repositories with the same name get the same
            // EmbedName, which the duplicate test relies on.
            return new Repository() { Name = name, Description = name, EmbedName = "20251213103000_" + name, ModelCfg = JsonConvert.SerializeObject(modelConfig) }.Init();
        }

        private static Doc NewDoc(string repositoryId, string content)
        {
            return new Doc() { Name = "notes", Content = content, RepositoryId = repositoryId, DocType = ".txt", Status = DocStatus.Wait, FileSize = content.Length }.Init();
        }

        private async Task<long> ScalarAsync(IRAGService service, string sql)
        {
            using (var conn = await ((RAGService_Sqlite)service).GetConnectionAsync())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                // SQLite returns count(*) as a 64-bit integer, hence the cast to long.
                return (long)cmd.ExecuteScalar();
            }
        }

        [Fact]
        public async Task KnowledgeBase_AddEmbedMatchDelete()
        {
            using (var ollama = new OllamaStandIn())
            {
                var service = await NewServiceAsync();
                var repository = NewRepository("my docs", ollama.BaseUrl + "/v1/embeddings");
                await service.AddRepository(repository);
                Assert.Equal(1024, (await service.GetRepositories()).Single().Dimension);

                // 1000 one-character tokens: chunks [0,450) [400,850) [800,1000).
                string content = string.Concat(Enumerable.Range(0, 125).Select(i => $"word{i:D3} "));
                var doc = NewDoc(repository.Id, content);
                await service.AddDocAsync(doc);
                var statuses = new List<DocStatus>();
                // The callback receives each status change in order.
                await service.DocEmbeddingAsync(doc.Id, (id, status) => statuses.Add(status));
                Assert.Equal(new[] { DocStatus.Embedding, DocStatus.Completed }, statuses.ToArray());
                Assert.Equal(DocStatus.Completed, (await service.GetDocsAsync(repository.Id)).Single().Status);
                // Embedding it again replaces its vector rows.
                await service.DocEmbeddingAsync(doc.Id);

                // "my docs" puts a space in the table name, so it is quoted.
                string table = "\"" + repository.EmbedName + "\"";
                using (var conn = await ((RAGService_Sqlite)service).GetConnectionAsync())
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = $"SELECT doc_offset_start, doc_offset_end FROM {table} ORDER BY doc_offset_start";
                    var offsets = new List<string>();
                    using (var r = cmd.ExecuteReader()) { while (r.Read()) offsets.Add(r.GetInt32(0) + "-" + r.GetInt32(1)); }
                    // Three rows after the second embedding show the first run's rows were
                    // replaced, not added to.
                    Assert.Equal(new[] { "0-450", "400-850", "800-1000" }, offsets);
                }

                // The query is exactly the middle chunk [400,850), so that chunk ranks first with
                // a similarity near 1.
                string query = content.Substring(400, 450);
                var matches = (await service.MatchEmbedAsync(repository.Id, query, 10)).ToList();
                // The limit is 10, but only three chunks exist.
                Assert.Equal(3, matches.Count);
                Assert.Equal(query, matches[0].Content);
                Assert.True(matches[0].Similarity > 0.99);
                // Similarity is the cosine of the two (normalised) vectors.
                var vectorizer = await ModelConfigBase.FromJson<ModelConfigBase>(repository.ModelCfg).GetTextVectorizerAsync();
                double cosine = vectorizer.GetEmbedding(query).Zip(vectorizer.GetEmbedding(matches[1].Content), (a, b) => (double)a * b).Sum();
                // Compared to three decimal places.
                Assert.Equal(cosine, matches[1].Similarity, 3);

                await service.DeleteDocAsync(doc.Id);
                // Deleting the doc removes its vector rows.
                Assert.Equal(0, await ScalarAsync(service, $"SELECT count(*) FROM {table}"));

                await service.DeleteRepositoryAsync(repository.Id);
                Assert.Empty(await service.GetRepositories());
                // Deleting the repository also drops its vector table.
                Assert.Equal(0, await ScalarAsync(service, $"SELECT count(*) FROM sqlite_master WHERE name = '{repository.EmbedName}'"));
            }
        }

        [Fact]
        public async Task BadInput_IsRefused_AndDuplicateEmbedNameLeavesNothing()
        {
            using (var ollama = new OllamaStandIn())
            {
                var service = await NewServiceAsync();
                var repository = NewRepository("kb", ollama.BaseUrl + "/v1/embeddings");
                await service.AddRepository(repository);

                // The limit must be positive, and a blank query is refused.
                await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => service.MatchEmbedAsync(repository.Id, "hello", 0));
                await Assert.ThrowsAsync<ArgumentException>(() => service.MatchEmbedAsync(repository.Id, "  ", 10));

                var duplicate = NewRepository("kb", ollama.BaseUrl + "/v1/embeddings");
                // The duplicate's EmbedName collides with the first one's. It is refused, and the
                // first stays the only repository.
                await Assert.ThrowsAsync<InvalidOperationException>(() => service.AddRepository(duplicate));
                Assert.Equal(repository.Id, (await service.GetRepositories()).Single().Id);
            }
        }

        [Fact]
        public async Task EmbeddingFailure_MarksDocFailed_AndFreeOfMissingIdDoesNotThrow()
        {
            // The service is created outside the server's using block so it outlives the server.
            // The repository and doc are added while the server runs.
            IRAGService service = await NewServiceAsync();
            Repository repository;
            Doc doc;
            using (var ollama = new OllamaStandIn())
            {
                repository = NewRepository("kb", ollama.BaseUrl + "/v1/embeddings");
                await service.AddRepository(repository);
                doc = NewDoc(repository.Id, "some text");
                await service.AddDocAsync(doc);
            }

            // The embedding server is gone now.
            var statuses = new List<DocStatus>();
            // The statuses report Embedding then Failed even though the call throws, and the
            // stored doc stays Failed.
            await Assert.ThrowsAsync<WebException>(() => service.DocEmbeddingAsync(doc.Id, (id, status) => statuses.Add(status)));
            Assert.Equal(new[] { DocStatus.Embedding, DocStatus.Failed }, statuses.ToArray());
            Assert.Equal(DocStatus.Failed, (await service.GetDocsAsync(repository.Id)).Single().Status);

            // Freeing an unknown id completes without an exception.
            await service.FreeAsync("missing-id");
        }
    }
}
