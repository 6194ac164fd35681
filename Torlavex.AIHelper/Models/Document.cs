/*
 * Document made of a title and a tree of outline items, with helpers that walk the tree in
 * pre-order: parent first, then its children. Titles can be formatted as Markdown headings whose
 * depth follows each item's Level. ToString gives a plain list of titles only, whatever the output
 * format.
 */
using System.Text;

namespace Torlavex.AIHelper.Models
{
    /// <summary>
    /// 文档对象。
    /// </summary>
    public class Document
    {
        /// <summary>
        /// 获取或设置文档的标题。
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 获取或设置文档的描述。
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 获取或设置文档输出的格式。
        /// </summary>
        public DocumentOutputFormat OutputFormat { get; set; }

        /// <summary>
        /// 获取大纲项集合对象。
        /// </summary>
        public OutlineItemCollection OutlineItems { get; } = new OutlineItemCollection(null);

        /// <summary>
        /// 获取或设置新行的分隔符，默认为换行符。
        /// </summary>
        public string NewLine { get; set; } = "\n";

        /// <summary>
        /// 本次GPT生成Token数量。
        /// </summary>
        public int UsageTokens { get; internal set; }
        
        /// <summary>
        /// 自动设置大纲项目是否需要生成内容的值。
        /// 如果当前大纲项有子项目，那么不生成内容。
        /// </summary>
        public void AutoSetEnabledCreateContent()
        {
            // ToList flattens the whole tree, so every level is handled: items with children are
            // set to false and leaves to true.
            foreach (var item in this.OutlineItems.ToList())
            {
                item.EnabledCreateContent = item.Children.Count == 0;
            }
        }

        /// <summary>
        /// 清空全部内容。
        /// </summary>
        public void ClearAllContent()
        {
            // Clears content on every item at every depth, also resetting the AI-created flag.
            foreach (var item in this.OutlineItems.ToList())
            {
                item.ClearContent();
            }
        }

        /// <summary>
        /// 获取最后一个节点的标题。
        /// </summary>
        /// <returns>返回最后一个节点的标题。</returns>
        public string GetLastTitle()
        {
            // With no outline items the document title is returned instead.
            if (this.OutlineItems.Count == 0)
            {
                return this.Title;
            }

            // The last item in pre-order is the deepest last descendant of the last top-level
            // item.
            return this.OutlineItems.GetLastItem().Title;
        }

        /// <summary>
        /// In Markdown the heading gets level + 1 '#' characters; in other formats the title is
        /// returned unchanged.
        /// </summary>
        private string FormatTitle(string title, int level)
        {
            if (this.OutputFormat == DocumentOutputFormat.Markdown)
            {
                // Example: the document title uses level 0 and gets "# ", a top-level item uses
                // level 1 and gets "## ".
                return "".PadLeft(level + 1, '#') + " " + title;
            }

            return title;
        }

        /// <summary>
        /// 获取最后一个节点的带格式标题。
        /// </summary>
        /// <returns>返回最后一个节点的标题。</returns>
        public string GetLastFormatTitle()
        {
            if (this.OutlineItems.Count == 0)
            {
                // With no outline items the formatted document title is returned.
                return this.GetFormatTitle();
            }
            var last = this.OutlineItems.GetLastItem();
            return GetFormatSubTitle(last);
        }

        /// <summary>
        /// 获取大纲根节点的标题。
        /// </summary>
        /// <returns>返回大纲根节点的标题。</returns>
        public string GetFormatTitle()
        {
            // The document title is always the single-'#' level.
            return FormatTitle(this.Title, 0);
        }

        /// <summary>
        /// 获取指定节点的标题。
        /// </summary>
        /// <param name="item">要获取标题对象的节点。</param>
        /// <returns>返回节点的标题。</returns>
        public string GetFormatSubTitle(OutlineItem item)
        {
            // Top-level items have Level 0 and are shifted by one so they sit below the document
            // title; the result matches OutlineItem.GetMarkdownTitle with its default offset.
            return FormatTitle(item.Title, item.Level + 1);
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            // Plain titles only, one per line, with no heading marks, indent or content.
            sb.AppendLine(this.Title);
            foreach (var item in this.OutlineItems)
            {
                PPTOutlineItemToString(item, sb);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Recursive pre-order: an item's title, then each of its children's subtrees.
        /// </summary>
        private void PPTOutlineItemToString(OutlineItem item, StringBuilder sb)
        {
            sb.AppendLine(item.Title);
            foreach (var it in item.Children)
            {
                PPTOutlineItemToString(it, sb);
            }
        }
    }
}
