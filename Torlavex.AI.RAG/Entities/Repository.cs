using System.ComponentModel;

namespace Torlavex.AI.RAG.Entities
{
    /// <summary>
    /// 知识库
    /// </summary>
    public class Repository : EntityBase, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 知识库名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 知识库描述
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 知识库对应的向量存储表名
        /// </summary>
        public string EmbedName { get; set; }

        /// <summary>
        /// 向量维度
        /// </summary>
        public int Dimension { get; set; }

        /// <summary>
        /// 模型配置（ModelConfig 的 JSON）
        /// </summary>
        public string ModelCfg { get; set; }

        private int _docCount;
        /// <summary>
        /// 文档数量（界面使用，不是数据表列；界面随之刷新）
        /// </summary>
        [NotColumn]
        public int DocCount
        {
            get { return _docCount; }
            set
            {
                if (_docCount == value) { return; }
                _docCount = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DocCount)));
            }
        }
    }
}
