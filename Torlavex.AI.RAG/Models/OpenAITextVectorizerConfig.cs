using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Torlavex.AI.RAG.Models
{
    /// <summary>
    /// OpenAI 接口形式的文本向量化服务（如 Ollama 的 /v1/embeddings）
    /// </summary>
    public class OpenAITextVectorizerConfig : TextVectorizerConfigBase
    {
        /// <summary>
        /// 模型名
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// 向量化服务地址，如 http://127.0.0.1:11434/v1/embeddings
        /// </summary>
        public string ApiUrl { get; set; }

        public override Task<ITextVectorizer> CreateAsync()
        {
            return Task.FromResult<ITextVectorizer>(new OpenAITextVectorizer(Model, ApiUrl));
        }

        private class OpenAITextVectorizer : ITextVectorizer
        {
            private readonly string _model;
            private readonly string _apiUrl;

            public OpenAITextVectorizer(string model, string apiUrl)
            {
                _model = model;
                _apiUrl = apiUrl;
            }

            /// <summary>
            /// POST {"model","input"}，读取 data[0].embedding
            /// </summary>
            public float[] GetEmbedding(string text)
            {
                string body = JsonConvert.SerializeObject(new { model = _model, input = text });
                // A new WebClient is made per call. UploadString blocks until the reply arrives
                // and throws WebException on an HTTP error status.
                using var client = new WebClient { Encoding = Encoding.UTF8 };
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                string reply = client.UploadString(_apiUrl, "POST", body);
                // Only the first entry of data is read, so one input text yields one vector.
                var embedding = JObject.Parse(reply)["data"]?[0]?["embedding"] as JArray;
                if (embedding == null || embedding.Count == 0)
                {
                    throw new WebException("embedding reply has no data[0].embedding");
                }
                // Each JSON number is cast to float. The vector length is whatever the service
                // returns.
                return embedding.Select(v => (float)v).ToArray();
            }
        }
    }
}
