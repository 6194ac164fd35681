using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Torlavex.AI.Tokenizers;

namespace Torlavex.AI.RAG.Models
{
    /// <summary>
    /// 模型配置：分块 + 分词 + 向量化。各实例的 JSON 带 "$type"，读回时还原为原来的具体类型。
    /// </summary>
    public class ModelConfig : ModelConfigBase
    {
        /// <summary>
        /// With TypeNameHandling.Auto, "$type" is written when the runtime type differs from the
        /// declared base, so subclasses survive a round trip.
        /// </summary>
        [JsonProperty(TypeNameHandling = TypeNameHandling.Auto)]
        public TextTokenSplitterConfigBase TextTokenSpliterConfigInstance { get; set; }

        [JsonProperty(TypeNameHandling = TypeNameHandling.Auto)]
        public TokenizerConfigBase TokenizerConfigInstance { get; set; }

        [JsonProperty(TypeNameHandling = TypeNameHandling.Auto)]
        public TextVectorizerConfigBase VectorizerConfigInstance { get; set; }

        private ITextVectorizer _vectorizer;

        public override async Task<ITextVectorizer> GetTextVectorizerAsync()
        {
            if (VectorizerConfigInstance == null) { throw new InvalidOperationException("VectorizerConfigInstance is not set"); }
            // Created on the first call and reused until FreeAll clears the field.
            return _vectorizer ??= await VectorizerConfigInstance.CreateAsync();
        }

        public override ITextTokenSplitter GetTextTokenSplitter()
        {
            if (TextTokenSpliterConfigInstance == null || TokenizerConfigInstance == null)
            {
                throw new InvalidOperationException("TextTokenSpliterConfigInstance and TokenizerConfigInstance must be set");
            }
            // Unlike the vectorizer, a new tokenizer and splitter are built on every call.
            return TextTokenSpliterConfigInstance.Create(TokenizerConfigInstance.Create());
        }

        public override void FreeAll()
        {
            (_vectorizer as IDisposable)?.Dispose();
            _vectorizer = null;
        }
    }

    /// <summary>
    /// 文本分块配置
    /// </summary>
    public abstract class TextTokenSplitterConfigBase
    {
        public abstract ITextTokenSplitter Create(ITokenizer tokenizer);
    }

    /// <summary>
    /// 分词器配置
    /// </summary>
    public abstract class TokenizerConfigBase
    {
        public abstract ITokenizer Create();
    }

    /// <summary>
    /// 文本向量化配置
    /// </summary>
    public abstract class TextVectorizerConfigBase
    {
        public abstract Task<ITextVectorizer> CreateAsync();
    }

    /// <summary>
    /// 文本分块器
    /// </summary>
    public interface ITextTokenSplitter
    {
        System.Collections.Generic.IEnumerable<TextTokenChunk> Split(string text);
    }

    /// <summary>
    /// 文本向量化器
    /// </summary>
    public interface ITextVectorizer
    {
        float[] GetEmbedding(string text);
    }
}
