/*
 * Wraps an IFreeSql instance in generic create, read, update and delete calls for any
 * Conversation-derived entity keyed by a long Id. The write methods take an optional DbTransaction
 * so several calls can share one transaction. Each write catches every exception and reports it as
 * -1 or false instead of throwing. The read methods run plain selects outside any transaction, and
 * their exceptions reach the caller.
 */
using DeepSeekDeploy.DataDB.Models;
using FreeSql;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

namespace DeepSeekDeploy.DataDB.DataAccess
{
    public class DialogueRepository<T> : IRepositoryConversation<T> where T : Conversation
    {
        /// <summary>
        /// Every query in this class is built from this instance. It is set once in the
        /// constructor.
        /// </summary>
        public readonly IFreeSql _context;
        public DialogueRepository(IFreeSql context)
        {
            _context = context;
        }

        /// <summary>
        /// Returns the identity the database generated for the new row, or -1 when the insert
        /// throws.
        /// </summary>
        public async Task<long> InsertEntityAsync(T entity, DbTransaction? transaction = null)
        {
            try
            {
                // 使用 WithTransaction 方法明确指定事务
                return await _context.Insert<T>(entity)
                                                  .WithTransaction(transaction)
                                                  .ExecuteIdentityAsync();
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Yields null when no row has this Id, which is why the return type is nullable.
        /// </summary>
        public async Task<T?> GetByIdAsync(long id)=> await _context.Select<T>().Where(u => u.Id == id).FirstAsync();
        public async Task<List<T>> GetAllAsync()=> await _context.Select<T>().ToListAsync();

        /// <summary>
        /// SetSource matches the row by the entity's primary key and writes its column values.
        /// False covers both a missing row and a thrown exception.
        /// </summary>
        public async Task<bool> UpdateAsync(T entity, DbTransaction? transaction = null)
        {
            try
            {
                int affectedRows = await _context
                    .Update<T>()
                    .WithTransaction(transaction)
                    .SetSource(entity)
                    .ExecuteAffrowsAsync();

                return affectedRows > 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// False means either no row had this Id or the delete threw, and the caller cannot tell
        /// which.
        /// </summary>
        public async Task<bool> DeleteAsync(long id, DbTransaction? transaction = null)
        {
            try
            {
                // 执行删除并获取受影响的行数
                int deletedRows = await _context.Delete<T>()
                                                   .WithTransaction(transaction)
                                                   .Where(u => u.Id == id)
                                                   .ExecuteAffrowsAsync();

                return deletedRows > 0;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes every row of the table, returning the count removed, or -1 on failure. The
        /// library runs no delete without a condition, so "1=1" names every row.
        /// </summary>
        public async Task<int> DeleteAllAsync(DbTransaction? transaction = null)
        {
            try
            {
                return await _context.Delete<T>().Where("1=1").WithTransaction(transaction).ExecuteAffrowsAsync();
            }
            catch (Exception ex)
            {
                return -1;
            }
        }

        /// <summary>
        /// FreeSql pages are 1-based, so pageIndex 2 with pageSize 10 skips 10 rows and returns up
        /// to the next 10.
        /// </summary>
        public async Task<List<T>> GetByPageAsync(int pageIndex, int pageSize)
            => await _context.Select<T>().Page(pageIndex, pageSize).ToListAsync();


        /// <summary>
        /// Counts every row in the table, not just one page. For example, 25 rows at a page size of
        /// 10 span 3 pages.
        /// </summary>
        public async Task<long> GetCountPageAsync()
            => await _context.Select<T>().CountAsync();



    }
}
