/*
 * Node of a document outline with a title, content and child nodes. Parent and Level have internal
 * setters and are maintained by the collection that holds the node, so inserting into or removing
 * from Children keeps them consistent. GetParent walks up the parent chain, and GetMarkdownTitle
 * turns the depth into a heading.
 */
namespace Torlavex.AIHelper.Models
{
    /// <summary>
    /// 大纲项类。
    /// </summary>
    public class OutlineItem
    {
        /// <summary>
        /// Created on first access, so leaf nodes carry no collection until something reads
        /// Children.
        /// </summary>
        private OutlineItemCollection _children;

        /// <summary>
        /// 获取节点的等级。
        /// </summary>
        public int Level { get; internal set; }

        /// <summary>
        /// 获取或设置节点的标题。
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 获取或设置节点的内容。
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 获取上级节点。
        /// </summary>
        public OutlineItem Parent { get; internal set; }

        /// <summary>
        /// 获取子节点集合。
        /// </summary>
        public OutlineItemCollection Children
        {
            get
            {
                // The collection is bound to this node, so items added to it get this node as
                // Parent and Level + 1.
                if (this._children == null)
                {
                    this._children = new OutlineItemCollection(this);
                }

                return this._children;
            }
        }

        /// <summary>
        /// 获取或设置生成内容的最大字符数量。
        /// </summary>
        public int ContentMaxChars { get; set; } = 200;

        /// <summary>
        /// 获取或设置内容是否为AI生成的。
        /// </summary>
        internal bool ContentCreatedByAI { get; set; }

        /// <summary>
        /// 获取或设置是否启用此字幕的内容生成。
        /// </summary>
        public bool EnabledCreateContent { get; set; } = true;

        /// <summary>
        /// 获取父节点的深度。
        /// </summary>
        /// <param name="n">父节点深度数量，0表示直接上级节点，1表示上级的上级节点，以此类推。</param>
        /// <returns>返回父节点。</returns>
        public OutlineItem GetParent(int n)
        {
            // 0 means the direct parent; each further step goes one level higher.
            if (n == 0)
            {
                return Parent;
            }

            if (n > 0)
            {
                var p = Parent;
                // Stops early when the chain ends, so asking beyond the root returns null: for an
                // item under A, which is under top-level B, GetParent(1) gives B and GetParent(2)
                // gives null.
                for (var i = 0; i < n; i++)
                {
                    if (p == null)
                    {
                        break;
                    }

                    p = p.Parent;
                }

                return p;
            }

            // Negative values are rejected.
            throw new System.ArgumentOutOfRangeException("n >= 0");
        }

        /// <summary>
        /// 获取Markdown的标题。
        /// </summary>
        /// <param name="n">偏移标题等级的值，默认值为2。</param>
        /// <returns>返回当前节点的Markdown标题。</returns>
        public string GetMarkdownTitle(int n = 2)
        {
            // Level plus the offset in '#' characters: with the default 2, a top-level item (Level
            // 0) gets "##" and its child gets "###".
            return "".PadLeft(this.Level + n, '#') + " " + this.Title;
        }

        /// <summary>
        /// 清空大纲项的内容。
        /// </summary>
        public void ClearContent()
        {
            // Also resets the AI-created flag, so cleared content is not counted as AI-created.
            this.Content = string.Empty;
            this.ContentCreatedByAI = false;
        }
    }
}
