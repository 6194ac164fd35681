// Stand-in for the HuggingFace tokenizer library (Torlavex.AI.Tokenizers). It reads the vocabulary
// of a tokenizer.json ("model.vocab": the Unigram list [[piece, score], ...] or a {piece: id} map)
// and cuts text by greedy longest match, spaces written as the Metaspace "▁", keeping each token's
// character offsets in the text. A character missing from the vocabulary becomes the unknown
// token. Not the real library.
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
        public int Id { get; set; }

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
        private readonly Dictionary<string, int> _vocab = new Dictionary<string, int>();
        private readonly int _unkId;
        private readonly int _maxPieceLength;

        private HuggingFaceTokenizer(JObject model)
        {
            if (model?["vocab"] is JArray list)
            {
                for (int i = 0; i < list.Count; i++) { _vocab[(string)list[i][0]] = i; }
            }
            else if (model?["vocab"] is JObject map)
            {
                foreach (var p in map.Properties()) { _vocab[p.Name] = (int)p.Value; }
            }
            if (_vocab.Count == 0) { throw new InvalidDataException("tokenizer.json has no model.vocab"); }
            _unkId = model["unk_id"]?.Type == JTokenType.Integer ? (int)model["unk_id"]
                : _vocab.TryGetValue((string)model["unk_token"] ?? "<unk>", out int id) ? id : 0;
            _maxPieceLength = _vocab.Keys.Max(k => k.Length);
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
                int id = _unkId;
                for (; len > 0; len--)
                {
                    if (_vocab.TryGetValue(s.Substring(i, len), out id)) { break; }
                }
                if (len == 0)
                {
                    id = _unkId;
                    len = char.IsHighSurrogate(s[i]) && i + 1 < s.Length ? 2 : 1;
                }
                tokens.Add(new TextToken { Id = id, Offset = new TextOffset { Start = i, End = i + len } });
                i += len;
            }
            return tokens;
        }
    }
}
