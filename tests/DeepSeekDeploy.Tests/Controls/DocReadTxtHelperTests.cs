using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using DeepSeekDeployModels.Helper;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using OpenMcdf;
using Xunit;

namespace DeepSeekDeploy.Tests.Controls
{
    public class DocReadTxtHelperTests
    {
        [Fact]
        public async Task DocxIsReadOneLinePerParagraphIncludingTableCells()
        {
            // A fresh temp name per run, deleted in finally even when the assertion fails.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".docx");
            try
            {
                using (var doc = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
                {
                    doc.AddMainDocumentPart().Document = new Document(new Body(
                        new Paragraph(new Run(new Text("第一段"))),
                        new Table(new TableRow(new TableCell(new Paragraph(new Run(new Text("cell")))))),
                        new Paragraph(new Run(new Text("last")), new Run(new Text("line")))));
                }
                // Each paragraph gives one line, the one inside a table cell too. Runs in one
                // paragraph join with no separator, so "last" and "line" give "lastline", and no
                // newline follows the last line.
                Assert.Equal(string.Join(Environment.NewLine, "第一段", "cell", "lastline"), await DocReadTxtHelper.ReadWordDocxTextAsync(path));
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public async Task DocIsReadThroughItsPieceTableWithoutFieldCodes()
        {
            // A Word 97 file: an 8-bit piece holding a field, then a UTF-16 piece, found through the
            // Clx in the 1Table stream; a Prc block before the piece table is skipped.
            string ansi = "Hello \x13 HYPERLINK \"x\" \x14link\x15 world\r", wide = "你好\r";
            // 0x800 bytes leaves room for the UTF-16 text copied at 0x700: three characters, six
            // bytes.
            var word = new byte[0x800];
            BitConverter.GetBytes((ushort)0xA5EC).CopyTo(word, 0);
            BitConverter.GetBytes((ushort)0x0200).CopyTo(word, 0x0A);
            // The same total, 35 + 3 = 38 characters, that the piece table below ends on.
            BitConverter.GetBytes(ansi.Length + wide.Length).CopyTo(word, 0x4C);
            Encoding.ASCII.GetBytes(ansi).CopyTo(word, 0x600);
            Encoding.Unicode.GetBytes(wide).CopyTo(word, 0x700);
            var table = new MemoryStream();
            var w = new BinaryWriter(table);
            w.Write((byte)1); w.Write((short)2); w.Write((short)0);
            // 28 is the byte size of what follows: three 4-byte character positions, then two
            // 8-byte piece descriptors (short, int, short).
            w.Write((byte)2); w.Write(3 * 4 + 2 * 8);
            // Piece boundaries in characters: 0, 35, 38. The first piece holds the 35 characters
            // of ansi and the second the 3 of wide.
            w.Write(0); w.Write(ansi.Length); w.Write(ansi.Length + wide.Length);
            // The two piece offsets must lead to where the text was copied into word, at 0x600 and
            // 0x700.
            w.Write((short)0); w.Write(0x600 * 2 | 0x40000000); w.Write((short)0);
            w.Write((short)0); w.Write(0x700); w.Write((short)0);
            BitConverter.GetBytes(0).CopyTo(word, 0x1A2);
            // Written only after the whole table is built, so the length counts all 38 bytes.
            BitConverter.GetBytes((int)table.Length).CopyTo(word, 0x1A6);

            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".doc");
            try
            {
                using (var root = RootStorage.Create(path))
                {
                    using (var s = root.CreateStream("WordDocument")) s.Write(word, 0, word.Length);
                    using (var s = root.CreateStream("1Table")) s.Write(table.ToArray(), 0, (int)table.Length);
                }
                // The field instruction between \x13 and \x14 is dropped and its result "link" is
                // kept. Each \r becomes a newline, so unlike the .docx output this one ends with
                // one.
                Assert.Equal("Hello link world" + Environment.NewLine + "你好" + Environment.NewLine, await DocReadTxtHelper.ConvertWordToTextAsync(path));
            }
            finally { File.Delete(path); }
        }
    }
}
