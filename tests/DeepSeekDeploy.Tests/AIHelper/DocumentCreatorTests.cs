using System.Linq;
using Torlavex.AIHelper;
using Torlavex.AIHelper.Ex;
using Torlavex.AIHelper.Impls;
using Torlavex.AIHelper.Impls.Qwen;
using Torlavex.AIHelper.Models;
using Xunit;

namespace DeepSeekDeploy.Tests.AIHelper
{
    [Collection(nameof(AIHelperServers))]
    public class DocumentCreatorTests(AIHelperServers servers)
    {
        [Fact]
        public void CreatorWritesTheOutlineThenEachSectionAndTheDocumentExportsAsMarkdown()
        {
            var creator = (DocumentCreator)AIHelperFactory.Instance.CreateDocumentCreator(new QwenChatClientConfig { Url = servers.OpenAiUrl, Model = "qwen-test", ApiKey = "key" });
            // The stand-in echoes the question, so the outline prompt carries the outline it returns.
            creator.UserPromptOutlineTemplate = "# {title}\n## 1. 起因\n## 2. 经过\n### 2.1 出发\n### 2.2 到达";
            var doc = new Document { Title = "一次旅行", OutputFormat = DocumentOutputFormat.Markdown };

            creator.CreateOutline(doc);
            Assert.Equal(new[] { "1. 起因", "2. 经过", "2.1 出发", "2.2 到达" }, doc.OutlineItems.ToList().Select(i => i.Title));
            // Index 1 is "2. 经过", and its second child "2.2 到达" is a ### heading with Level 1.
            Assert.Equal(1, doc.OutlineItems[1].Children[1].Level);

            // Each leaf section gets the reply to its own prompt; a section with children gets none.
            creator.CreateDocument(doc);
            Assert.Contains("的章节“1. 起因”", doc.OutlineItems[0].Content);
            Assert.Contains("的章节“2.2 到达”", doc.OutlineItems[1].Children[1].Content);
            Assert.True(string.IsNullOrEmpty(doc.OutlineItems[1].Content));

            var markdown = doc.ToMarkdownDocument();
            // Only heading lines are compared. The title becomes the single # line, and the
            // outline keeps its ## and ### levels.
            Assert.Equal(new[] { "# 一次旅行", "## 1. 起因", "## 2. 经过", "### 2.1 出发", "### 2.2 到达" },
                markdown.Split('\n').Where(l => l.StartsWith("#")));
            Assert.Contains("的章节“2.1 出发”", markdown);
        }

        [Fact]
        public void CancelAtTheFirstSectionHeadingFillsNoLaterSection()
        {
            var creator = (DocumentCreator)AIHelperFactory.Instance.CreateDocumentCreator(new QwenChatClientConfig { Url = servers.OpenAiUrl, Model = "qwen-test", ApiKey = "key" });
            creator.UserPromptOutlineTemplate = "# {title}\n## 1. 起因\n## 2. 经过";
            var doc = new Document { Title = "一次旅行", OutputFormat = DocumentOutputFormat.Markdown };
            creator.CreateOutline(doc);

            foreach (var part in creator.CreateDocumentUseStream(doc))
            {
                // Cancel is called when the first section's heading is yielded. After that, the
                // second section must stay empty.
                if (part == doc.GetFormatSubTitle(doc.OutlineItems[0])) creator.Cancel();
            }
            Assert.True(string.IsNullOrEmpty(doc.OutlineItems[1].Content));
        }
    }
}
