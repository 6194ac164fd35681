/*
 * Stores knowledge bases in SQLite: a repository table, a doc table, and one vec0 virtual table
 * per repository holding chunk text, character offsets and embeddings. Every public method opens
 * its own connection through GetConnectionAsync, which sets up the SQLite provider while a static
 * flag is unset and loads the vector extension on each connection, so ConnectionString must be set
 * and InitAsync run before other calls. AddRepository embeds a probe string to learn the vector
 * size and creates the repository's vector table. DocEmbeddingAsync splits a stored doc, embeds
 * each chunk with the repository's model and writes the vectors, recording progress in the doc's
 * status. MatchEmbedAsync embeds a query with that same model and returns the nearest chunks,
 * while deletes run in transactions so rows and vectors go together.
 */
using Dapper;
using Microsoft.Data.Sqlite;
using Torlavex.AI.RAG;
using Torlavex.AI.RAG.Entities;
using Torlavex.AI.RAG.Models;
using Torlavex.AI.Tokenizers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Torlavex.AI.RAG.Sqlite
{

    /// <summary>
    /// Holds no state besides ConnectionString and the static init flag; each call works on a fresh
    /// connection that it disposes.
    /// </summary>
    public class RAGService_Sqlite : IRAGService
    {
        /// <summary>
        /// 判断Sqlite是否已进行初始化
        /// </summary>
        public static bool IsSqliteInit { get; private set; } = false;

        /// <summary>
        /// Read on every call to GetConnectionAsync, so it has to be set before InitAsync or any
        /// other method runs.
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// 初始化数据服务
        /// </summary>
        /// <returns></returns>
        public async Task InitAsync()
        {
            // Both statements use IF NOT EXISTS, so running this again on an existing database
            // keeps its tables and data; vector tables are created per repository in AddRepository
            // instead.
            using var conn = await GetConnectionAsync();
            await CreateRepositoryTableAsync(conn);
            await CreateDocTableAsync(conn);
        }

        #region --Private--

        /// <summary>
        /// 创建知识库表
        /// </summary>
        /// <param name="conn"></param>
        /// <returns></returns>
        private async Task CreateRepositoryTableAsync(SqliteConnection conn)
        {
            string sql = @"-- 知识库表
CREATE TABLE IF NOT EXISTS repository (
    id TEXT PRIMARY KEY,
    creation_time INTEGER NOT NULL, -- 创建时间（毫秒）
    modify_time INTEGER NOT NULL, -- 修改时间（毫秒）
    name TEXT NOT NULL, -- 知识库名称
    description TEXT, -- 知识库描述
    embed_name TEXT NOT NULL,-- 知识库对应的向量存储表名
    dimension INTEGER, -- 向量维度
    model_cfg TEXT NOT NULL -- 模型配置
);";
            await conn.ExecuteAsync(sql);
        }

        /// <summary>
        /// 创建知识库文档内容表
        /// </summary>
        /// <param name="conn"></param>
        /// <returns></returns>
        private async Task CreateDocTableAsync(SqliteConnection conn)
        {
            string sql = @"-- 知识库文档内容
CREATE TABLE IF NOT EXISTS doc (
    id TEXT PRIMARY KEY,
    creation_time INTEGER NOT NULL, -- 创建时间（毫秒）
    modify_time INTEGER NOT NULL, -- 修改时间（毫秒）
    file_size INTEGER NOT NULL, -- 文件大小（byte）
    name TEXT NOT NULL, -- 文档名
    content TEXT NOT NULL, -- 文件内容
    repository_id TEXT NOT NULL, -- 知识库ID
    doc_type TEXT NOT NULL, -- 类型
    status INTEGER NOT NULL -- 状态
);";
            await conn.ExecuteAsync(sql);
        }

        /// <summary>
        /// 创建知识库对应的向量存储表
        /// </summary>
        /// <param name="embedName"></param>
        /// <param name="dimension"></param>
        /// <returns></returns>
        private async Task CreateEmbedTableAsync(SqliteConnection conn, System.Data.IDbTransaction trans, string embedName, int dimension)
        {
            // The name is built from embedName and spliced into the SQL text, because SQLite
            // cannot bind a table name as a parameter.
            string tableName = EntityEx.GetTableName<EmbedVec>(embedName);
            // FLOAT[dimension] fixes the vector length for the table; a model returning 768 floats
            // gives FLOAT[768]. Running inside the caller's transaction lets a rollback in
            // AddRepository discard the table together with the repository row.
            string sql = $@"-- 向量存储表
CREATE VIRTUAL TABLE IF NOT EXISTS {tableName} USING vec0 (
    id TEXT PRIMARY KEY,
    creation_time INTEGER NOT NULL, -- 创建时间（毫秒）
    modify_time INTEGER NOT NULL, -- 修改时间（毫秒）
    content TEXT NOT NULL, -- 文本内容
    embedding FLOAT[{dimension}], -- 向量 {dimension}维度
    doc_id TEXT NOT NULL, -- 原始文档ID
    doc_offset_start INTEGER NOT NULL, -- 在原始文档中的位置 起始字符索引
    doc_offset_end INTEGER NOT NULL -- 在原始文档中的位置 结束字符索引
);";
            await conn.ExecuteAsync(sql, null, trans);
        }

        /// <summary>
        /// 删除向量存储表
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="trans"></param>
        /// <param name="embedName"></param>
        /// <returns></returns>
        private async Task DeleteEmbedTableAsync(SqliteConnection conn, System.Data.IDbTransaction trans, string embedName)
        {
            string tableName = EntityEx.GetTableName<EmbedVec>(embedName);
            // There is no IF EXISTS, so dropping a table that is not there throws, and
            // DeleteRepositoryAsync then rolls back the whole delete.
            string sql = $"DROP TABLE {tableName};";
            await conn.ExecuteAsync(sql, null, trans);
        }

        /// <summary>
        /// 加载SQLite的向量扩展
        /// </summary>
        /// <param name="connection">已打开的SQLite连接</param>
        private void LoadVecExt(SqliteConnection connection)
        {
            string startupPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string extPath = Path.Combine(startupPath, "ext", "vec0.dll");

            // 加载扩展
            connection.LoadExtension(extPath, null);
        }

        #endregion

        /// <summary>
        /// 获取数据库连接
        /// </summary>
        /// <returns></returns>
        public async Task<SqliteConnection> GetConnectionAsync()
        {
            // The flag is static, so the provider setup is shared by all instances and later calls
            // skip it.
            if (!IsSqliteInit)
            {
                SQLitePCL.Batteries.Init();
                IsSqliteInit = true;
            }
            SqliteConnection connection = new SqliteConnection(ConnectionString);
            await connection.OpenAsync();

            // The sqlite-vec extension is loaded on every new connection, because an extension
            // belongs to the connection it was loaded on and vec0 tables cannot be used without
            // it. The path is resolved next to the entry assembly, under ext/vec0.dll. A connection
            // whose load fails is disposed before the error goes on.
            try
            {
                LoadVecExt(connection);
            }
            catch
            {
                connection.Dispose();
                throw;
            }
            // The caller owns the returned connection and must dispose it.
            return connection;
        }

        #region --知识库管理--

        /// <summary>
        /// 添加知识库
        /// </summary>
        /// <param name="repository"></param>
        /// <returns></returns>
        public async Task AddRepository(Repository repository)
        {
            if (repository == null) { throw new ArgumentNullException(nameof(repository)); }

            // The model config is parsed and its vectorizer built before any connection opens, so
            // a bad config fails without touching the database.
            ModelConfigBase modelConfig = ModelConfigBase.FromJson<ModelConfigBase>(repository.ModelCfg);
            var vectorizer = await modelConfig.GetTextVectorizerAsync();

            // 获取嵌入
            float[] embedding = vectorizer.GetEmbedding("test");

            // The dimension comes from the probe embedding's length (say 384) and replaces
            // whatever the caller set; it then sizes the vec0 column.
            repository.Dimension = embedding.Length;

            using SqliteConnection conn = await GetConnectionAsync();
            using (SqliteTransaction? trans = conn.BeginTransaction())
            {
                try
                {
                    // 检查EmbedName
                    var otherRepository = await conn.QueryFirstOrDefaultAsync<Repository>(
                        EntityEx.ToQuerySql<Repository>("embed_name = @embed_name"),
                            new { embed_name = repository.EmbedName }, trans);
                    // The EmbedName check runs inside the transaction; a duplicate throws, and the
                    // catch below rolls back.
                    if (otherRepository != null)
                    {
                        throw new InvalidOperationException("EmbedName duplicate");
                    }

                    string sql = EntityEx.ToInsertSql(repository);
                    await conn.ExecuteAsync(sql, repository, trans);

                    await CreateEmbedTableAsync(conn, trans, repository.EmbedName, repository.Dimension);

                    // Commit only after both the repository row and its vector table exist, so
                    // neither is kept without the other.
                    trans.Commit();
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// 获取知识库列表
        /// </summary>
        /// <returns></returns>
        public async Task<Repository[]> GetRepositories()
        {
            using SqliteConnection conn = await GetConnectionAsync();
            var repositories = await conn.QueryAsync<Repository>(EntityEx.ToQuerySql<Repository>());
            return repositories.ToArray();
        }

        /// <summary>
        /// 更新知识库
        /// </summary>
        /// <param name="repository"></param>
        /// <returns></returns>
        public async Task UpdateRepositoryAsync(Repository repository)
        {
            using var conn = await GetConnectionAsync();
            // Refreshes the modify time first. Only the repository row is written; the vector
            // table keeps its existing name and dimension.
            repository.NewModifyTime();
            await conn.ExecuteAsync(EntityEx.ToUpdateSql<Repository>("id = @Id"), repository);
        }

        /// <summary>
        /// 删除知识库
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task DeleteRepositoryAsync(string id)
        {
            using SqliteConnection conn = await GetConnectionAsync();
            using (SqliteTransaction? trans = conn.BeginTransaction())
            {
                try
                {
                    // QueryFirstAsync throws for an unknown id, which rolls everything back. The
                    // row is read before it is deleted because its Id and EmbedName are needed
                    // afterwards.
                    var repository = await conn.QueryFirstAsync<Repository>(EntityEx.ToQuerySql<Repository>("id = @id"), new { id }, trans);
                    await conn.ExecuteAsync(EntityEx.ToDeleteSql<Repository>("id = @id"), new { id }, trans);

                    // Docs and their vectors go first, then the vector table is dropped, all in
                    // one transaction.
                    await DeleteDocsAsync(conn, trans, repository);

                    await DeleteEmbedTableAsync(conn, trans, repository.EmbedName);

                    trans.Commit();
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// 获取模型配置
        /// </summary>
        /// <param name="repositoryId"></param>
        /// <returns></returns>
        public async Task<ModelConfigBase> GetModelConfigAsync(string repositoryId)
        {
            using SqliteConnection conn = await GetConnectionAsync();
            // Throws for an unknown id; the config is parsed anew from ModelCfg on every call.
            var repository = await conn.QueryFirstAsync<Repository>(EntityEx.ToQuerySql<Repository>("id = @id"), new { id = repositoryId });
            return ModelConfigBase.FromJson<ModelConfigBase>(repository.ModelCfg);
        }

        #endregion

        #region --文档管理--

        /// <summary>
        /// 添加文档
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public async Task AddDocAsync(Doc doc)
        {
            if (doc == null) { throw new ArgumentNullException(nameof(doc)); }
            using SqliteConnection conn = await GetConnectionAsync();

            // This lookup throws when doc.RepositoryId names no repository, so nothing is inserted
            // in that case. The doc is stored without vectors until DocEmbeddingAsync runs.
            var repository = await conn.QueryFirstAsync<Repository>(EntityEx.ToQuerySql<Repository>("id = @id"), new { id = doc.RepositoryId });

            // 添加文档内容
            string sql = EntityEx.ToInsertSql(doc);
            await conn.ExecuteAsync(sql, doc);
        }

        /// <summary>
        /// 更新文档内容（不包含嵌入检索内容）
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public async Task UpdateDocAsync(Doc doc)
        {
            using var conn = await GetConnectionAsync();
            // Every column is written by id. Vector rows are left alone, so changing Content here
            // leaves the old embeddings in place until DocEmbeddingAsync runs again.
            doc.NewModifyTime();
            await conn.ExecuteAsync(EntityEx.ToUpdateSql<Doc>("id = @Id"), doc);
        }

        /// <summary>
        /// 查询知识库下的文档
        /// </summary>
        /// <param name="repositoryId"></param>
        /// <returns></returns>
        public async Task<Doc[]> GetDocsAsync(string repositoryId)
        {
            using SqliteConnection conn = await GetConnectionAsync();
            var docs = await conn.QueryAsync<Doc>(EntityEx.ToQuerySql<Doc>("repository_id = @repository_id"), new { repository_id = repositoryId });
            return docs.ToArray();
        }

        /// <summary>
        /// 查询文档详情
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<Doc> GetDocAsync(string id)
        {
            using SqliteConnection conn = await GetConnectionAsync();
            // Unlike the other lookups, this returns null instead of throwing when no doc has the
            // id.
            return await conn.QueryFirstOrDefaultAsync<Doc>(
                EntityEx.ToQuerySql<Doc>("id = @id"),
                new { id });
        }

        /// <summary>
        /// 删除文档
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task DeleteDocAsync(string id)
        {
            using SqliteConnection conn = await GetConnectionAsync();
            using (SqliteTransaction? trans = conn.BeginTransaction())
            {
                try
                {
                    var doc = await conn.QueryFirstAsync<Doc>(EntityEx.ToQuerySql<Doc>("id = @id"), new { id }, trans);
                    // The repository is read for its EmbedName, which names the vector table to
                    // clean; a missing doc or repository throws and rolls back.
                    var repository = await conn.QueryFirstAsync<Repository>(EntityEx.ToQuerySql<Repository>("id = @id"), new { id = doc.RepositoryId }, trans);

                    await conn.ExecuteAsync(EntityEx.ToDeleteSql<Doc>("id = @id"), new { id }, trans);
                    await conn.ExecuteAsync(EntityEx.ToDeleteSql<EmbedVec>("doc_id = @doc_id", repository.EmbedName), new { doc_id = id }, trans);

                    trans.Commit();
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// 删除知识库下的所有文档
        /// </summary>
        /// <param name="repositoryId"></param>
        /// <returns></returns>
        public async Task DeleteDocsAsync(string repositoryId)
        {
            using SqliteConnection conn = await GetConnectionAsync();
            using (SqliteTransaction? trans = conn.BeginTransaction())
            {
                try
                {
                    var repository = await conn.QueryFirstAsync<Repository>(EntityEx.ToQuerySql<Repository>("id = @id"), new { id = repositoryId }, trans);

                    await DeleteDocsAsync(conn, trans, repository);

                    trans.Commit();
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// 删除某个知识库下的所有文档
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="trans"></param>
        /// <param name="repository"></param>
        /// <returns></returns>
        private async Task DeleteDocsAsync(SqliteConnection conn, System.Data.IDbTransaction trans, Repository repository)
        {
            // Doc ids are read before the doc rows are deleted, because nothing would be left to
            // find them by afterwards.
            var docs = await conn.QueryAsync<Doc>(EntityEx.ToQuerySql<Doc>("repository_id = @repository_id"), new { repository_id = repository.Id }, trans);
            await conn.ExecuteAsync(EntityEx.ToDeleteSql<Doc>("repository_id = @repository_id"), new { repository_id = repository.Id }, trans);
            // Dapper expands the id array in the IN clause into one parameter per id, removing the
            // vectors of all the repository's docs.
            await conn.ExecuteAsync(EntityEx.ToDeleteSql<EmbedVec>("doc_id in @doc_ids", repository.EmbedName), new { doc_ids = docs.Select(p => p.Id).ToArray() }, trans);
        }

        /// <summary>
        /// 提取文档内容的嵌入
        /// </summary>
        /// <param name="docId"></param>
        /// <param name="onSucceed">每个状态发生改变后会回调</param>
        /// <returns></returns>
        public async Task DocEmbeddingAsync(string docId, Action<string, DocStatus>? onSucceed = null)
        {
            // The finally block at the end disposes this on every path, including the rethrow from
            // the inner catch.
            SqliteConnection conn = await GetConnectionAsync();
            try
            {
                // Loading the doc, repository, vectorizer and splitter happens before any status
                // change, so a failure here throws without marking the doc Failed or calling
                // onSucceed.
                var doc = await conn.QueryFirstAsync<Doc>(EntityEx.ToQuerySql<Doc>("id = @id"), new { id = docId });

                var repository = await conn.QueryFirstAsync<Repository>(EntityEx.ToQuerySql<Repository>("id = @id"), new { id = doc.RepositoryId });
                var modelConfig = ModelConfigBase.FromJson<ModelConfigBase>(repository.ModelCfg);
                var vectorizer = await modelConfig.GetTextVectorizerAsync();
                var textSplitter = modelConfig.GetTextTokenSplitter();

                doc.Status = DocStatus.Embedding;
                // UpdateDocAsync opens its own connection, so each status change is saved at once,
                // separately from the vector writes.
                await UpdateDocAsync(doc);
                // onSucceed fires after each status write: Embedding here, then Completed or
                // Failed.
                onSucceed?.Invoke(doc.Id, doc.Status);

                try
                {
                    // Each chunk carries its text and start and end offsets into doc.Content;
                    // chunks are embedded one by one in split order.
                    var chunks = textSplitter.Split(doc.Content).ToArray();
                    // 生成向量列表
                    var docEmbeddings = new List<DocumentEmbeddingInfo>();
                    foreach (var chunk in chunks)
                    {
                        float[] embedding = vectorizer.GetEmbedding(chunk.Text); // 转换为Float32数组
                        docEmbeddings.Add(new DocumentEmbeddingInfo
                        {
                            Chunk = chunk,
                            Embedding = embedding
                        });
                    }

                    // Select is lazy, so the EmbedVec objects, with Init applied, are built only
                    // while Dapper walks the sequence during the insert.
                    var insertVecParams = docEmbeddings.Select(p => new EmbedVec
                    {
                        Content = p.Chunk.Text,
                        DocId = doc.Id,
                        Embedding = Utils.ToBlob(p.Embedding),
                        DocOffsetStart = p.Chunk.Offset.Start,
                        DocOffsetEnd = p.Chunk.Offset.End,
                    }.Init());
                    string sql = EntityEx.ToInsertSql<EmbedVec>(repository.EmbedName);
                    // Dapper runs the insert once per element of the sequence, and it does so
                    // outside any transaction. If an embedding call or an insert fails partway,
                    // the rows already written stay in the vector table while the doc is marked
                    // Failed. Running the embedding again first deletes the doc's old rows.
                    await conn.ExecuteAsync(EntityEx.ToDeleteSql<EmbedVec>("doc_id = @doc_id", repository.EmbedName), new { doc_id = doc.Id });
                    await conn.ExecuteAsync(sql, insertVecParams);

                    doc.Status = DocStatus.Completed;
                    await UpdateDocAsync(doc);
                    onSucceed?.Invoke(doc.Id, doc.Status);
                }
                catch (Exception)
                {
                    // The doc is marked Failed and the callback is told before the exception is
                    // rethrown.
                    doc.Status = DocStatus.Failed;
                    await UpdateDocAsync(doc);
                    onSucceed?.Invoke(doc.Id, doc.Status);
                    throw;
                }
            }
            finally
            {
                conn.Dispose();
            }
        }

        /// <summary>
        /// 文档嵌入信息（带特征值）
        /// </summary>
        private class DocumentEmbeddingInfo
        {
            /// <summary>
            /// Keeps each chunk's text and offsets paired with its vector until the rows are built.
            /// </summary>
            public TextTokenChunk Chunk { get; set; }

            public float[] Embedding { get; set; }
        }

        #endregion

        #region --向量查询--

        /// <summary>
        /// 向量匹配
        /// </summary>
        /// <param name="repositoryId">知识库ID</param>
        /// <param name="text">原始文本</param>
        /// <param name="limit"></param>
        /// <returns></returns>
        public async Task<IEnumerable<EmbedVecMatchResult>> MatchEmbedAsync(string repositoryId, string text, int limit)
        {
            // Arguments are checked before a connection opens or a model loads.
            if (string.IsNullOrWhiteSpace(repositoryId))
            {
                throw new ArgumentException(nameof(repositoryId));
            }
            if (string.IsNullOrWhiteSpace(text))
            {
                throw new ArgumentException(nameof(text));
            }
            if (limit < 1)
            {
                throw new ArgumentOutOfRangeException("limit must be greater than 0");
            }

            using SqliteConnection conn = await GetConnectionAsync();

            // 查询文档
            var repository = await conn.QueryFirstAsync<Repository>(EntityEx.ToQuerySql<Repository>("id = @id"), new { id = repositoryId });
            var modelConfig = ModelConfigBase.FromJson<ModelConfigBase>(repository.ModelCfg);
            // The query has to be embedded by the same model as the stored chunks, so the
            // vectorizer comes from the repository's configuration.
            var vectorizer = await modelConfig.GetTextVectorizerAsync();
            // 获取嵌入
            var embed = vectorizer.GetEmbedding(text);
            var embedBlob = Utils.ToBlob(embed);
            // 查询
            string sql = EntityEx.ToQuerySql<EmbedVecMatchResult>("embedding MATCH @QueryVector ORDER BY distance ASC LIMIT @Limit", repository.EmbedName);
            // vec0 reads MATCH with ORDER BY distance and LIMIT as a nearest-neighbour search:
            // with limit 5, at most 5 chunks come back, closest first, fewer if the table holds
            // fewer.
            return await conn.QueryAsync<EmbedVecMatchResult>(sql, new { QueryVector = embedBlob, Limit = limit });
        }

        #endregion

        /// <summary>
        /// 释放知识库推理资源（如：GPU资源）
        /// </summary>
        /// <param name="repositoryId">知识库ID</param>
        /// <returns></returns>
        public async Task FreeAsync(string repositoryId)
        {
            try
            {
                // Any failure, including an unknown repository id, is swallowed here. FreeAll acts
                // on a config freshly parsed from ModelCfg.
                ModelConfigBase config = await GetModelConfigAsync(repositoryId);
                config.FreeAll();
            }
            catch
            {
                // 忽略释放资源时的异常
            }
        }
    }
}
