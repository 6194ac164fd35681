using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using OpenMcdf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace DeepSeekDeployModels.Helper
{
    /// <summary>
    /// 读取Word文档文本 (.docx and Word 97-2003 .doc)
    /// </summary>
    public static class DocReadTxtHelper
    {
        /// <summary>
        /// The text of a .docx, one line per paragraph (table cells included).
        /// </summary>
        public static Task<string> ReadWordDocxTextAsync(string filePath)
        {
            return Task.Run(() =>
            {
                // ReadWrite sharing lets a document that Word still has open be read.
                using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (WordprocessingDocument doc = WordprocessingDocument.Open(stream, false))
                {
                    Body body = doc.MainDocumentPart?.Document?.Body;
                    if (body == null)
                        return string.Empty;
                    return string.Join(Environment.NewLine, body.Descendants<Paragraph>().Select(p => p.InnerText));
                }
            });
        }

        /// <summary>
        /// The text of a Word 97-2003 .doc: the main document's characters found through its
        /// piece table ([MS-DOC] Clx), field codes left out, one line per paragraph.
        /// </summary>
        public static Task<string> ConvertWordToTextAsync(string filePath)
        {
            return Task.Run(() =>
            {
                using (RootStorage root = RootStorage.OpenRead(filePath))
                {
                    byte[] word = ReadAll(root.OpenStream("WordDocument"));
                    if (BitConverter.ToUInt16(word, 0) != 0xA5EC)
                        throw new InvalidDataException("不是Word文档");
                    ushort flags = BitConverter.ToUInt16(word, 0x0A);
                    if ((flags & 0x0100) != 0)
                        throw new InvalidDataException("文档已加密");
                    byte[] table = ReadAll(root.OpenStream((flags & 0x0200) != 0 ? "1Table" : "0Table"));
                    int ccpText = BitConverter.ToInt32(word, 0x4C);
                    int pos = BitConverter.ToInt32(word, 0x1A2); // fcClx

                    // Prc blocks (0x01) come first; the Pcdt (0x02) holds the PlcPcd: n+1 CPs, n Pcds.
                    while (table[pos] == 0x01)
                        pos += 3 + BitConverter.ToInt16(table, pos + 1);
                    if (table[pos] != 0x02)
                        throw new InvalidDataException("找不到文本片段表");
                    int n = (BitConverter.ToInt32(table, pos + 1) - 4) / 12;
                    int plc = pos + 5;
                    var text = new StringBuilder();
                    Encoding ansi = Encoding.GetEncoding(1252);
                    for (int i = 0; i < n && text.Length < ccpText; i++)
                    {
                        int count = BitConverter.ToInt32(table, plc + (i + 1) * 4) - BitConverter.ToInt32(table, plc + i * 4);
                        uint fc = BitConverter.ToUInt32(table, plc + (n + 1) * 4 + i * 8 + 2);
                        int offset = (int)(fc & 0x3FFFFFFF);
                        // Bit 30 marks 8-bit text at fc/2; otherwise it is UTF-16 at fc.
                        text.Append((fc & 0x40000000) != 0
                            ? ansi.GetString(word, offset / 2, count)
                            : Encoding.Unicode.GetString(word, offset, count * 2));
                    }
                    return CleanDocText(text.ToString(0, Math.Min(text.Length, ccpText)));
                }
            });
        }

        private static byte[] ReadAll(Stream stream)
        {
            using (stream)
            using (var buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                return buffer.ToArray();
            }
        }

        /// <summary>
        /// Drops field instructions (0x13 … 0x14) and marks, keeps field results, turns paragraph,
        /// cell, line and page marks into line breaks and leaves out other control characters.
        /// </summary>
        private static string CleanDocText(string text)
        {
            var result = new StringBuilder(text.Length);
            var fields = new Stack<bool>(); // true while inside a field's instructions
            foreach (char c in text)
            {
                if (c == '\x13') fields.Push(true);
                else if (c == '\x14') { if (fields.Count > 0) { fields.Pop(); fields.Push(false); } }
                else if (c == '\x15') { if (fields.Count > 0) fields.Pop(); }
                else if (fields.Contains(true)) { }
                else if (c == '\r' || c == '\x07' || c == '\x0B' || c == '\x0C') result.Append(Environment.NewLine);
                else if (c == '\t' || c >= ' ') result.Append(c);
            }
            return result.ToString();
        }
    }
}
