using Torlavex.AI.Tokenizers;

namespace Torlavex.AI.RAG.Models
{
    /// <summary>
    /// HuggingFace 分词器（tokenizer.json）
    /// </summary>
    public class HuggingFaceTokenizerConfig : TokenizerConfigBase
    {
        /// <summary>
        /// tokenizer.json 路径
        /// </summary>
        public string ModelFile { get; set; }

        public override ITokenizer Create()
        {
            // The file is loaded again on every call. Nothing is cached here.
            return HuggingFaceTokenizer.FromFile(ModelFile);
        }
    }
}
