/*
 * Converts a Document to Markdown text and rebuilds a Document from Markdown headings. The writers
 * emit the document title as a "#" heading and each outline item as a heading whose depth is its
 * Level plus two. One writer adds generated content under the leading run of top-level items; the
 * other writes the bare outline recursively. The reader splits text on the document's NewLine, and
 * each line must be a heading that either sets the title or adds a new item placed relative to the
 * last outline item, so lines must arrive in document order.
 */
using System;
using System.Text;

namespace Torlavex.AIHelper.Ex
{
    /// <summary>
    /// 转换文档为markdown配置
    /// </summary>
    public class ConvertToMarkdownDocumentStringSettings
    {
        /// <summary>
        /// 启用段落后空行
        /// </summary>
        public bool EnabledParagraphEmptyNewLine { get; set; } = false;
        /// <summary>
        /// 启用标题下空行
        /// </summary>
        public bool EnabledTitleEmptyNewLine { get; set; } = true;
        /// <summary>
        /// 启用标题内容之间换行
        /// </summary>
        public bool EnabledTitleAndContentEmptyNewLine { get; set; } = true;
    }
    /// <summary>
    /// 转换扩展方法（转换为markdown格式）
    /// </summary>
    public static class DocumentMarkdownEx
    {
        /// <summary>
        /// 转换文档为markdown
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static string ToMarkdownDocument(this Models.Document doc)
        {
            // Uses the settings defaults: no blank lines between paragraphs, a blank line after
            // each heading, and a blank line after each content block.
            return doc.ToMarkdownDocument(new ConvertToMarkdownDocumentStringSettings());
        }
        /// <summary>
        /// 转换文档为markdown
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public static string ToMarkdownDocument(this Models.Document doc, ConvertToMarkdownDocumentStringSettings settings)
        {
            var sb = new StringBuilder();
            sb.AppendLine("# " + doc.Title);
            if (settings.EnabledTitleEmptyNewLine)
                sb.AppendLine();
            // Only top-level items are visited here, so child items and their content are not
            // written by this method.
            var items = doc.OutlineItems.ToList();
            foreach (var item in items)
            {
                // The loop stops at the first item without AI-created content, so no later items
                // are written, even ones that have content.
                if (item.ContentCreatedByAI == false)
                    break;
                // Level 0 gives "##" and level 1 gives "###", leaving "#" for the document title.
                // With defaults, title "Report" and item "Intro" (level 0, content "A" newline
                // "B") produce "# Report", blank, "## Intro", blank, "A", "B", blank.
                sb.AppendLine("".PadLeft(item.Level + 2, '#') + " " + item.Title);
                if (settings.EnabledTitleEmptyNewLine)
                    sb.AppendLine();
                if (!string.IsNullOrWhiteSpace(item.Content))
                {
                    // Adds the heading-to-content gap only when the heading has not already been
                    // followed by a blank line, so two blank lines never stack up there.
                    if (!settings.EnabledTitleEmptyNewLine && settings.EnabledTitleAndContentEmptyNewLine)
                        sb.AppendLine();
                    // Empty entries are dropped, so blank lines inside the content collapse.
                    // AppendLine then rejoins the lines with Environment.NewLine rather than
                    // doc.NewLine.
                    var lines = item.Content.Split(new[] { doc.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < lines.Length; i++)
                    {
                        sb.AppendLine(lines[i]);
                        // The i < Length - 1 check puts blank lines only between paragraphs, never
                        // after the last one.
                        if (settings.EnabledParagraphEmptyNewLine && i < lines.Length - 1)
                            sb.AppendLine();
                    }
                    // Whitespace-only content skips the whole block, so its heading gets no
                    // trailing blank line.
                    if (settings.EnabledTitleAndContentEmptyNewLine)
                        sb.AppendLine();
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// 转换markdown标题
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static string ToMarkdownTitle(this Models.Document doc)
        {
            // Writes headings only, with no content, no blank lines and no check on AI-created
            // content.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("# " + doc.Title);
            foreach (var item in doc.OutlineItems)
            {
                PPTOutlineItemToMarkdownTitle(item, sb);
            }

            return sb.ToString();
        }
        /// <summary>
        /// Appends a heading for the item, then for each child, in depth-first pre-order, so
        /// nesting follows Level.
        /// </summary>
        private static void PPTOutlineItemToMarkdownTitle(Models.OutlineItem item, StringBuilder sb)
        {
            sb.AppendLine("".PadLeft(item.Level + 2, '#') + " " + item.Title);
            foreach (var subItem in item.Children)
            {
                PPTOutlineItemToMarkdownTitle(subItem, sb);
            }
        }
        /// <summary>
        /// 尝试解析一行并插入文档（仅限markdown类型）
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="line"></param>
        /// <returns></returns>
        public static bool TryParseLineInsertDocument(this Models.Document doc, string line)
        {
            // Any exception is swallowed and reported as false.
            try
            {
                /*
               规则：
               1.导入的文档，不应添加内容
               2.导入规则如下（e=empty t=title）（标题的个数为标题等级）
               +t
               +t++
               +t++t+
               +t++t++t
               +t+ t
               +t+ t+
               +t+ t++t
               不应该出现这种情况：
                t
                 t
                t+
                 +
               3.当前所在标题项是最后一个标题项。
               */
                var item = doc.OutlineItems.GetLastItem();
                // Only heading lines are accepted. Plain text, blank lines and lines made only of
                // '#' all end at return false.
                if (TryParseMarkdownTitle(line, out var lineTitle, out var sharpCount))
                {
                    // Before any outline item exists, every "#" line sets the title, so a later
                    // one overwrites an earlier one.
                    if (item == null && sharpCount == 1)
                    {
                        doc.Title = lineTitle;
                        return true;
                    }
                    // A "#" line after items exist, or a line with no leading '#', is rejected.
                    if (sharpCount <= 1)
                    {
                        return false;
                    }
                    // The first outline heading must be "##".
                    if (item == null && sharpCount != 2)
                    {
                        return false;
                    }
                    if (item == null)
                    {
                        var subItem = new Models.OutlineItem { Title = lineTitle };
                        doc.OutlineItems.Add(subItem);
                        return true;
                    }
                    // Turns the '#' count into a target level: "##" gives 0 and "###" gives 1.
                    var addIndex = sharpCount - 2;
                    if (addIndex == 0)
                    {
                        var subItem = new Models.OutlineItem { Title = lineTitle };
                        doc.OutlineItems.Add(subItem);
                        return true;
                    }
                    else if (addIndex > item.Level)
                    {
                        // A heading may go at most one level deeper than the last item. "####"
                        // (addIndex 2) right after a level-0 item gives a difference of 2 and is
                        // rejected.
                        if (addIndex - item.Level == 1)
                        {
                            var subItem = new Models.OutlineItem { Title = lineTitle };
                            item.Children.Add(subItem);
                            item = subItem;
                            return true;
                        }
                        else
                            return false;
                    }
                    else
                    {
                        // For a same-level or shallower heading, the difference between the levels
                        // is passed to GetParent. For example, a last item at level 2 followed by
                        // "###" (addIndex 1) calls GetParent(1).
                        var parent = item.GetParent(item.Level - addIndex);
                        if (parent == null)
                            return false;
                        var subItem = new Models.OutlineItem { Title = lineTitle };
                        parent.Children.Add(subItem);
                        item = subItem;
                        return true;
                    }
                }
            }
            catch { }
            return false;
        }
        /// <summary>
        /// 从markdown加载
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="markdown"></param>
        /// <exception cref="FormatException"></exception>
        public static void ParseFrom(this Models.Document doc, string markdown)
        {
            // Empty lines are dropped before parsing. Items inserted before a failing line stay in
            // the document, because a failure throws without undoing anything.
            var lines = markdown.Split(new[] { doc.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in lines)
            {
                if (!doc.TryParseLineInsertDocument(line))
                    throw new FormatException();
            }
        }
        /// <summary>
        /// 尝试从markdown加载
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="markdown"></param>
        /// <returns></returns>
        public static bool TryParseFrom(this Models.Document doc, string markdown)
        {
            // Turns any failure, including a FormatException from a non-heading line, into false.
            // The document may be left partly filled.
            try
            {
                doc.ParseFrom(markdown);
                return true;
            }
            catch
            {
                return false;
            }
        }
        private static bool TryParseMarkdownTitle(string? line, out string? title, out int sharpCount)
        {
            title = null;
            sharpCount = 0;
            // Null, empty or whitespace-only lines are not headings.
            if (string.IsNullOrWhiteSpace(line))
            {
                return false;
            }
            // Counts only the leading '#' characters. Leading spaces give a count of 0.
            for (int i = 0; i < line.Length; i++)
            {
                if (line[i] == '#')
                {
                    sharpCount++;
                    continue;
                }
                else
                {
                    break;
                }
            }
            // A line of only '#', such as "###", has no title text.
            if (sharpCount == line.Length)
                return false;
            // "## Intro " yields a count of 2 and the title "Intro". "##Intro" is accepted too,
            // and "abc" returns true with a count of 0.
            title = line.Substring(sharpCount).Trim();
            return true;
        }
    }
}
