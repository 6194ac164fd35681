using DeepSeekDeployModels.Enum;
using DeepSeekDeployModels.Models.Chat;

namespace DeepSeekDeployModels.Models
{
    /// <summary>
    /// One item of the chat list, as the views show it and as a conversation is stored:
    /// a user message (Right), an AI reply (Left, filled while it streams) or a tip (Center).
    /// </summary>
    public class GatherSourceModel : ModelInterface
    {
        public RoleEnum IsLeftPosition { get; set; }

        /// <summary>
        /// The user's side; null on AI replies and tips.
        /// </summary>
        public UserItem UserItem { get; set; }

        private string _replyContent = string.Empty;
        /// <summary>
        /// 回复内容 (the reply, or the tip's text)
        /// </summary>
        public string ReplyContent
        {
            get => _replyContent;
            set { _replyContent = value; OnPropertyChanged(); }
        }

        private string _thinkContent = string.Empty;
        /// <summary>
        /// 深度思考内容 (the text between think tags)
        /// </summary>
        public string ThinkContent
        {
            get => _thinkContent;
            set { _thinkContent = value; OnPropertyChanged(); }
        }

        private bool _isCompleteShow;
        /// <summary>
        /// True once the item is complete (the reply has ended).
        /// </summary>
        public bool IsCompleteShow
        {
            get => _isCompleteShow;
            set { _isCompleteShow = value; OnPropertyChanged(); }
        }
    }
}
