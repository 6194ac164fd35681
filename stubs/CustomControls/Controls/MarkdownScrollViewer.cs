// Stand-in for the CustomControls Markdown viewer: shows the Markdown text as a FlowDocument
// rendered by Markdig.Wpf, selectable and copyable.
using System.Windows;
using System.Windows.Controls;
using Markdig;
using Markdig.Wpf;

namespace CustomControls.Controls
{
    public class MarkdownScrollViewer : FlowDocumentScrollViewer
    {
        private static readonly MarkdownPipeline Pipeline = new MarkdownPipelineBuilder().UseSupportedExtensions().Build();

        public static readonly DependencyProperty MarkdownProperty = DependencyProperty.Register(
            nameof(Markdown), typeof(string), typeof(MarkdownScrollViewer),
            new PropertyMetadata(null, (d, e) => ((MarkdownScrollViewer)d).Render()));

        /// <summary>The Markdown text to show.</summary>
        public string Markdown
        {
            get => (string)GetValue(MarkdownProperty);
            set => SetValue(MarkdownProperty, value);
        }

        private void Render()
        {
            Document = Markdig.Wpf.Markdown.ToFlowDocument(Markdown ?? string.Empty, Pipeline);
        }

        public void SelectAll()
        {
            if (Document != null)
                Selection?.Select(Document.ContentStart, Document.ContentEnd);
        }

        /// <summary>Puts the selected text on the clipboard.</summary>
        public void CopyToClipboard()
        {
            var text = Selection?.Text;
            if (!string.IsNullOrEmpty(text))
                Clipboard.SetText(text);
        }
    }
}
