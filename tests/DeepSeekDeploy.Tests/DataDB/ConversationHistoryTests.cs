using DeepSeekDeploy.DataDB;
using DeepSeekDeploy.DataDB.DataAccess;
using DeepSeekDeploy.DataDB.Models;
using DeepSeekDeployModels.Enum;
using DeepSeekDeployModels.Helper;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace DeepSeekDeploy.Tests.DataDB
{
    public class ConversationHistoryTests
    {
        /// <summary>
        /// Set by OpenDatabase. SaveAsync and the tests take transaction connections from its pool.
        /// </summary>
        private IFreeSql freeSql;

        /// <summary>The database the app opens (OfficeAiAssistant.db in the working folder), in a fresh temporary folder.</summary>
        private DataDBCurdHelper OpenDatabase()
        {
            var dir = Path.Combine(Path.GetTempPath(), "datadb-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var old = Environment.CurrentDirectory;
            // InitializeDatabase creates the file in the working folder, so the folder is switched
            // for that call. It is restored in finally, even if the call throws, because the
            // setting is process-wide.
            Environment.CurrentDirectory = dir;
            try
            {
                freeSql = FreeSqlInitializerHelper.Instance.InitializeDatabase();
            }
            finally
            {
                Environment.CurrentDirectory = old;
            }
            // Shows the file was created in the fresh folder and not in the one the tests started
            // in.
            Assert.True(File.Exists(Path.Combine(dir, "OfficeAiAssistant.db")));
            return new DataDBCurdHelper(new DialogueRepository<Conversation>(freeSql), new MessageRepository<MessageCollection>(freeSql));
        }

        /// <summary>As AppLeftViewModel.InsertDBDataAsync: the conversation, then its message, in one transaction.</summary>
        private async Task<Conversation> SaveAsync(DataDBCurdHelper db, string name)
        {
            var conversation = Singleton<DataDBEntityHelper>.Instance.GetConversation(name);
            // The transaction runs on a pooled connection. That connection is disposed, and so
            // returned, only after Commit.
            var conn = freeSql.Ado.MasterPool.Get();
            using (var transaction = conn.Value.BeginTransaction())
            {
                var cId = await db.InsertConversationAsync(conversation, transaction);
                // The third content byte is the name's length, so messages can be told apart:
                // "first" gives {1,2,5}, "new" gives {1,2,3}.
                var msgId = await db.InsertMessageAsync(Singleton<DataDBEntityHelper>.Instance.GetMessageCollection(cId, new byte[] { 1, 2, (byte)name.Length }), transaction);
                // Both inserts return -1 on failure, so a positive id means the row was written.
                Assert.True(cId > 0 && msgId > 0);
                transaction.Commit();
                conn.Dispose();
                // The returned id is copied back so callers can look up this conversation and its
                // message.
                conversation.Id = cId;
            }
            return conversation;
        }

        [Fact]
        public async Task History_SaveListRenameDeleteOneAndAll()
        {
            var db = OpenDatabase();
            var first = await SaveAsync(db, "first");
            var second = await SaveAsync(db, "second");

            // Conversations list in the order they were saved.
            Assert.Equal(new[] { "first", "second" }, (await db.AllConversationAsync()).Select(c => c.Name));
            Assert.Equal(new byte[] { 1, 2, 5 }, (await db.GetItemMessageAsync(first.Id)).Content);

            // Rename, as ConversationListViewModel.UpdateDBDataAsync.
            first.Name = "renamed";
            var conn = freeSql.Ado.MasterPool.Get();
            using (var transaction = conn.Value.BeginTransaction())
            {
                Assert.True(await db.UpdateConversationAsync(first, transaction));
                transaction.Commit();
                conn.Dispose();
            }
            Assert.Equal("renamed", (await db.ItemConversationAsync(first.Id)).Name);

            // Delete one, as DeleteDBDataAsync: the message is read outside the open transaction.
            conn = freeSql.Ado.MasterPool.Get();
            using (var transaction = conn.Value.BeginTransaction())
            {
                var message = await db.GetItemMessageAsync(second.Id);
                // The message is deleted by its own Id, not by the conversation's.
                Assert.True(await db.DeleteMessageAsync(message.Id, transaction));
                Assert.True(await db.DeleteConversationAsync(second.Id, transaction));
                transaction.Commit();
                conn.Dispose();
            }
            Assert.Equal(new[] { first.Id }, (await db.AllConversationAsync()).Select(c => c.Id));
            // A conversation with no message row reads back as null rather than throwing.
            Assert.Null(await db.GetItemMessageAsync(second.Id));

            // Delete all, as DeleteAllDBDataAsync.
            conn = freeSql.Ado.MasterPool.Get();
            using (var transaction = conn.Value.BeginTransaction())
            {
                // The count is the conversation rows removed: only one was left.
                Assert.Equal(1, await db.DeleteAllAsync(transaction));
                transaction.Commit();
                conn.Dispose();
            }
            Assert.Empty(await db.AllConversationAsync());

            // Delete all leaves the message rows; a new conversation must not take an old id and find an old message.
            var again = await SaveAsync(db, "new");
            // 3 is the length of "new". Reading the old "first" message would give {1,2,5}.
            Assert.Equal(new byte[] { 1, 2, 3 }, (await db.GetItemMessageAsync(again.Id)).Content);
        }

        [Fact]
        public async Task FailedInsert_ReturnsMinusOne_AndRollbackLeavesNothing()
        {
            var db = OpenDatabase();
            var first = await SaveAsync(db, "first");

            var conn = freeSql.Ado.MasterPool.Get();
            using (var transaction = conn.Value.BeginTransaction())
            {
                var cId = await db.InsertConversationAsync(Singleton<DataDBEntityHelper>.Instance.GetConversation("second"), transaction);
                Assert.True(cId > 0);
                // A second message row for the first conversation breaks the unique ConversationID index.
                Assert.Equal(-1, await db.InsertMessageAsync(Singleton<DataDBEntityHelper>.Instance.GetMessageCollection(first.Id), transaction));
                // The rollback also undoes the "second" conversation, even though its insert
                // succeeded.
                transaction.Rollback();
                conn.Dispose();
            }
            Assert.Equal(new[] { first.Id }, (await db.AllConversationAsync()).Select(c => c.Id));
            // Only the first conversation's message remains.
            Assert.Single(await db.AllMessageAsync());
        }

        /// <summary>
        /// Dates group relative to today: 0 is today, -1 yesterday, -2 through -6 the last seven
        /// days, and -7 or earlier, like any future date, more than seven days.
        /// </summary>
        [Theory]
        [InlineData(0, DataListEnun.Today)]
        [InlineData(-1, DataListEnun.Yesterday)]
        [InlineData(-2, DataListEnun.Last7Day)]
        [InlineData(-6, DataListEnun.Last7Day)]
        [InlineData(-7, DataListEnun.More7Day)]
        [InlineData(1, DataListEnun.More7Day)]
        public void GetDataListEnun_GroupsByCalendarDate(int days, DataListEnun expected)
        {
            // DateTime.Today is midnight, so only the calendar date varies between cases.
            Assert.Equal(expected, new Conversation { UpdateAt = DateTime.Today.AddDays(days) }.GetDataListEnun());
        }
    }
}
