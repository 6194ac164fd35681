using System;
using System.Collections.Generic;
using Torlavex.AI.Tokenizers;

namespace Torlavex.AI.RAG.Models
{
    /// <summary>
    /// 按 Token 数分块：每块至多 MaxTokens 个 Token，与上一块重叠 OverlapTokens 个
    /// </summary>
    public class SimpleTextTokenSpliterConfig : TextTokenSplitterConfigBase
    {
        public int MaxTokens { get; set; }

        public int OverlapTokens { get; set; }

        public override ITextTokenSplitter Create(ITokenizer tokenizer)
        {
            // This check keeps the step MaxTokens - OverlapTokens at 1 or more, so the loop in
            // Split always moves forward. For example, MaxTokens 100 and OverlapTokens 20 give
            // chunks starting at tokens 0, 80 and 160.
            if (MaxTokens < 1 || OverlapTokens < 0 || OverlapTokens >= MaxTokens)
            {
                throw new InvalidOperationException($"need MaxTokens >= 1 and 0 <= OverlapTokens < MaxTokens (got {MaxTokens}, {OverlapTokens})");
            }
            return new SimpleTextTokenSplitter(tokenizer, MaxTokens, OverlapTokens);
        }

        private class SimpleTextTokenSplitter : ITextTokenSplitter
        {
            private readonly ITokenizer _tokenizer;
            private readonly int _maxTokens;
            private readonly int _overlapTokens;

            public SimpleTextTokenSplitter(ITokenizer tokenizer, int maxTokens, int overlapTokens)
            {
                _tokenizer = tokenizer;
                _maxTokens = maxTokens;
                _overlapTokens = overlapTokens;
            }

            public IEnumerable<TextTokenChunk> Split(string text)
            {
                var tokens = _tokenizer.Encode(text);
                for (int first = 0; first < tokens.Count; first += _maxTokens - _overlapTokens)
                {
                    // last is an inclusive index and is clamped to the final token, so the last
                    // chunk can hold fewer than MaxTokens tokens. If Encode returns no tokens, the
                    // loop never runs and no chunk is produced.
                    int last = Math.Min(first + _maxTokens, tokens.Count) - 1;
                    // The chunk text runs from the first token's start to the last token's end in
                    // the source string, so whitespace between tokens is kept.
                    int start = tokens[first].Offset.Start;
                    int end = tokens[last].Offset.End;
                    yield return new TextTokenChunk
                    {
                        Text = text.Substring(start, end - start),
                        Offset = new TextOffset { Start = start, End = end },
                    };
                    // Stop once a chunk reaches the final token. With 10 tokens, max 4 and overlap
                    // 2, the chunk starting at 6 covers tokens 6 to 9. Without this stop, a chunk
                    // starting at 8 would repeat tokens already covered.
                    if (last == tokens.Count - 1) { yield break; }
                }
            }
        }
    }
}
