using System;
using System.IO;
using DeepSeekDeployModels.Helper;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace DeepSeekDeploy.Tests.Controls
{
    public class PdfReadTxtHelperTests
    {
        [Fact]
        public void PdfTextIsReadFromEveryPage()
        {
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            // Both texts sit at the same spot on separate pages, so only the page split separates
            // them.
            builder.AddPage(PageSize.A4).AddText("First page", 12, new PdfPoint(25, 700), font);
            builder.AddPage(PageSize.A4).AddText("Second page", 12, new PdfPoint(25, 700), font);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            try
            {
                File.WriteAllBytes(path, builder.Build());
                // Pages are joined by a newline, with none after the last page.
                Assert.Equal("First page" + Environment.NewLine + "Second page", PdfReadTxtHelper.ReadPdfText(path));
            }
            finally { File.Delete(path); }
        }
    }
}
