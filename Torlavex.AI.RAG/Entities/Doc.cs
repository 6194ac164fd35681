using System.ComponentModel;

namespace Torlavex.AI.RAG.Entities
{
    /// <summary>
    /// 知识库文档
    /// </summary>
    public class Doc : EntityBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Only Status raises this event. Changes to the other properties do not refresh the UI.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 文件大小（byte）
        /// </summary>
        public long FileSize { get; set; }

        /// <summary>
        /// 文档名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 文件内容
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 知识库ID
        /// </summary>
        public string RepositoryId { get; set; }

        /// <summary>
        /// 类型（扩展名）
        /// </summary>
        public string DocType { get; set; }

        private DocStatus _status;
        /// <summary>
        /// 状态（界面随之刷新）
        /// </summary>
        public DocStatus Status
        {
            get { return _status; }
            set
            {
                // Assigning the current status raises nothing, so repeated identical updates cause
                // no UI refresh.
                if (_status == value) { return; }
                _status = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Status)));
            }
        }
    }
}
