/*
 * Maps one stored message to the MessageCollection table. ConversationID links it to its
 * conversation, and the body is held as raw bytes in Content. Only UpdateAt raises a change
 * notice.
 */
using DeepSeekDeployModels.Models;
using FreeSql.DataAnnotations;
using System;

namespace DeepSeekDeploy.DataDB.Models
{

    /// <summary>
    /// Both indexes are unique. Each conversation can therefore own at most one MessageCollection
    /// row, and no two rows may share an UpdateAt value.
    /// </summary>
    [Table(Name = "MessageCollection")]
    [Index("idx_IdentityKey", "UpdateAt", true)]
    [Index("idx_ConversationIDKey", "ConversationID", true)]
    public class MessageCollection : ModelInterface
    {
        [Column(IsPrimary = true, IsIdentity = true)]
        public long Id { get; set; }

        /// <summary>
        /// Holds the Id of the owning Conversation row. GetMessageCollection sets it from its
        /// collectionId argument.
        /// </summary>
        public long ConversationID { get; set; }

        public string Name { get; set; } = null;

        [Column(ServerTime = DateTimeKind.Local, CanUpdate = false)]
        public DateTime CreatedAt { get; set; }

        private DateTime _updatedAt;
        [Column(ServerTime = DateTimeKind.Local)]
        public DateTime UpdateAt
        {
            get => _updatedAt; set
            {
                _updatedAt = value;
                OnPropertyChanged(nameof(UpdateAt));
            }
        }
        public string Description { get; set; }

        public byte[] Content { get; set; }

        public string Extend1 { get; set; }
        public string Extend2 { get; set; }

    }
}
