/*
 * Gives callers one object for conversation and message persistence by holding a conversation
 * repository and a message repository. Each method forwards its arguments to the matching
 * repository call unchanged. Results and optional transactions pass straight through, so a -1 or
 * false from a conversation write means the repository caught an exception or, for updates and
 * deletes, matched no row. DeleteAllAsync clears only the Conversation table and leaves messages
 * alone. GetItemMessageAsync takes a conversation Id rather than a message Id.
 */
using DeepSeekDeploy.DataDB.DataAccess;
using DeepSeekDeploy.DataDB.Models;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

namespace DeepSeekDeploy.DataDB
{
    /// <summary>
    /// Keeps no logic of its own, so changes in behaviour belong in the repositories it wraps.
    /// </summary>
    public class DataDBCurdHelper
    {
        /// <summary>
        /// Repository for the Conversation table, also exposed through the DialogueRepository
        /// property.
        /// </summary>
        private readonly DialogueRepository<Conversation> dialogueRepository;
        /// <summary>
        /// Holds the message repository; all the Message methods below go through it.
        /// </summary>
        private readonly MessageRepository<MessageCollection> messageRepository;

        /// <summary>
        /// Lets callers reach repository methods that have no wrapper here, such as GetByPageAsync
        /// and GetCountPageAsync.
        /// </summary>
        public DialogueRepository<Conversation> DialogueRepository => this.dialogueRepository;

        /// <summary>
        /// Stores both repositories exactly as given. Nothing here creates them or checks them for
        /// null.
        /// </summary>
        public DataDBCurdHelper(DialogueRepository<Conversation> _dialogue,MessageRepository<MessageCollection> _message)
        {
            this.dialogueRepository = _dialogue;
            this.messageRepository = _message;
        }


        #region ConversationCurd


        /// <summary>
        /// 修改数据
        /// </summary>
        public async Task<bool> UpdateConversationAsync(Conversation entity, DbTransaction? transaction = null)=> await dialogueRepository.UpdateAsync(entity,transaction);


        /// <summary>
        /// 插入数据
        /// </summary>
        public async Task<long> InsertConversationAsync(Conversation entity, DbTransaction? transaction = null) => await dialogueRepository.InsertEntityAsync(entity, transaction);


        /// <summary>
        /// 删除数据
        /// </summary>
        public async Task<bool> DeleteConversationAsync(long id, DbTransaction? transaction = null) => await dialogueRepository.DeleteAsync(id, transaction);


        /// <summary>
        /// 获所有的数据
        /// </summary>
        public async Task<List<Conversation>> AllConversationAsync() => await dialogueRepository.GetAllAsync();


        /// <summary>
        /// 获取当前对象
        /// </summary>
        public async Task<Conversation?> ItemConversationAsync(long id) => await dialogueRepository.GetByIdAsync(id);


        /// <summary>
        /// 删除全部
        /// </summary>
        public async Task<int> DeleteAllAsync(DbTransaction? transaction = null) => await dialogueRepository.DeleteAllAsync(transaction);

        #endregion


        #region MessageCurd

        /// <summary>
        /// 修改数据
        /// </summary>
        public async Task<bool> UpdateMessageAsync(MessageCollection entity, DbTransaction? transaction = null) => await messageRepository.UpdateAsync(entity, transaction);


        /// <summary>
        /// 插入数据
        /// </summary>
        public async Task<long> InsertMessageAsync(MessageCollection entity, DbTransaction? transaction = null) => await messageRepository.InsertEntityAsync(entity, transaction);


        /// <summary>
        /// 删除数据
        /// </summary>
        public async Task<bool> DeleteMessageAsync(long id, DbTransaction? transaction = null) => await messageRepository.DeleteAsync(id, transaction);


        /// <summary>
        /// 获所有的数据
        /// </summary>
        public async Task<List<MessageCollection>> AllMessageAsync() => await messageRepository.GetAllAsync();


        /// <summary>
        /// 获取当前对象
        /// </summary>
        public async Task<MessageCollection?> ItemMessageAsync(long id) => await messageRepository.GetByIdAsync(id);

        /// <summary>
        /// 获取当前对象
        /// </summary>
        public async Task<MessageCollection?> GetItemMessageAsync(long ConversationId) => await messageRepository.GetChildrenByParentIdAsync(ConversationId);


        #endregion
    }
}
