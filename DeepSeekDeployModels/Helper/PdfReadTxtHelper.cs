using System;
using System.Linq;
using UglyToad.PdfPig;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;

namespace DeepSeekDeployModels.Helper
{
    /// <summary>
    /// 读取PDF文本
    /// </summary>
    public static class PdfReadTxtHelper
    {
        /// <summary>
        /// The text of every page in reading order, pages separated by a line break.
        /// </summary>
        public static string ReadPdfText(string filePath)
        {
            using (PdfDocument document = PdfDocument.Open(filePath))
            {
                return string.Join(Environment.NewLine, document.GetPages().Select(p => ContentOrderTextExtractor.GetText(p)));
            }
        }
    }
}
