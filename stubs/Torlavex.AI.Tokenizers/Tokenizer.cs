// Stand-in for the HuggingFace tokenizer library (Torlavex.AI.Tokenizers). It reads the vocabulary
// of a tokenizer.json ("model.vocab": the Unigram list [[piece, score], ...]) and cuts text by
// greedy longest match, spaces written as the Metaspace "▁", keeping each token's character
// offsets in the text. A character missing from the vocabulary is a token of its own. Not the
// real library.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Torlavex.AI.Tokenizers
{
    /// <summary>
    /// 文本中的字符位置 [Start, End)
    /// </summary>
    public struct TextOffset
    {
        public int Start { get; set; }

        public int End { get; set; }
    }

    /// <summary>
    /// 分词结果
    /// </summary>
    public class TextToken
    {
        public TextOffset Offset { get; set; }
    }

    /// <summary>
    /// 按 Token 切分出的文本块
    /// </summary>
    public class TextTokenChunk
    {
        public string Text { get; set; }

        public TextOffset Offset { get; set; }
    }

    public interface ITokenizer
    {
        IReadOnlyList<TextToken> Encode(string text);
    }

    public class HuggingFaceTokenizer : ITokenizer
    {
        private readonly HashSet<string> _vocab = new HashSet<string>();
        private readonly int _maxPieceLength;

        private HuggingFaceTokenizer(JObject model)
        {
            if (model?["vocab"] is JArray list)
            {
                foreach (var piece in list) { _vocab.Add((string)piece[0]); }
            }
            if (_vocab.Count == 0) { throw new InvalidDataException("tokenizer.json has no model.vocab"); }
            _maxPieceLength = _vocab.Max(k => k.Length);
        }

        public static HuggingFaceTokenizer FromFile(string path)
        {
            var json = JObject.Parse(File.ReadAllText(path));
            return new HuggingFaceTokenizer(json["model"] as JObject);
        }

        public IReadOnlyList<TextToken> Encode(string text)
        {
            var tokens = new List<TextToken>();
            if (string.IsNullOrEmpty(text)) { return tokens; }
            // 空白写作 "▁"，长度不变，位置与原文一一对应
            string s = new string(text.Select(c => char.IsWhiteSpace(c) ? '\u2581' : c).ToArray());
            int i = 0;
            while (i < s.Length)
            {
                int len = Math.Min(_maxPieceLength, s.Length - i);
                while (len > 0 && !_vocab.Contains(s.Substring(i, len))) { len--; }
                if (len == 0)
                {
                    len = char.IsHighSurrogate(s[i]) && i + 1 < s.Length ? 2 : 1;
                }
                tokens.Add(new TextToken { Offset = new TextOffset { Start = i, End = i + len } });
                i += len;
            }
            return tokens;
        }
    }
}
