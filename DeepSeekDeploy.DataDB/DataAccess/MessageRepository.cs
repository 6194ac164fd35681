using DeepSeekDeploy.DataDB.Models;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

namespace DeepSeekDeploy.DataDB.DataAccess
{
    /// <summary>
    /// Message rows, one per conversation (linked by ConversationID); failures come back as -1 or
    /// false like DialogueRepository.
    /// </summary>
    public class MessageRepository<T> : IRepositoryConversation<T> where T : MessageCollection
    {
        public readonly IFreeSql _context;
        public MessageRepository(IFreeSql context)
        {
            _context = context;
        }

        /// <summary>
        /// 插入数据，返回新的自增Id，失败返回 -1
        /// </summary>
        public async Task<long> InsertEntityAsync(T entity, DbTransaction? transaction = null)
        {
            // Any exception becomes -1 and its cause is not kept. A clash with the unique
            // ConversationID or UpdateAt index is one such exception.
            try
            {
                return await _context.Insert<T>(entity).WithTransaction(transaction).ExecuteIdentityAsync();
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Unlike the writes, the reads let exceptions through. An id with no row gives null.
        /// </summary>
        public async Task<T?> GetByIdAsync(long id) => await _context.Select<T>().Where(u => u.Id == id).FirstAsync();
        public async Task<List<T>> GetAllAsync() => await _context.Select<T>().ToListAsync();

        /// <summary>
        /// 获取会话的消息记录，没有时返回 null
        /// </summary>
        public async Task<T?> GetChildrenByParentIdAsync(long parentId) => await _context.Select<T>().Where(u => u.ConversationID == parentId).FirstAsync();

        public async Task<bool> UpdateAsync(T entity, DbTransaction? transaction = null)
        {
            try
            {
                // SetSource matches the row by the entity's primary key Id. The result is false
                // when no row has that Id or when the update throws.
                return await _context.Update<T>().WithTransaction(transaction).SetSource(entity).ExecuteAffrowsAsync() > 0;
            }
            catch
            {
                return false;
            }
        }

        public async Task<bool> DeleteAsync(long id, DbTransaction? transaction = null)
        {
            try
            {
                // An unknown id and a thrown error both give false.
                return await _context.Delete<T>().WithTransaction(transaction).Where(u => u.Id == id).ExecuteAffrowsAsync() > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
