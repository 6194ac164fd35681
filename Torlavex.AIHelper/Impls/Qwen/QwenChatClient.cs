/*
 * Streams a chat reply from an OpenAI-compatible chat completions endpoint configured by
 * QwenChatClientConfig and yields one ChatResponse per server-sent-event "data:" line. The request
 * body carries the model, the messages with lower-cased roles, stream=true, max_tokens and at most
 * one of temperature or top_p, and it is posted with a bearer key. Reading stops normally at the
 * end of the stream or a "[DONE]" line. It yields a Cancel response when the token is cancelled
 * and throws ChatClientException for any other non-blank line.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Http;
using System.Threading;
using System.IO;
using Torlavex.AIHelper.Models;
using Newtonsoft.Json.Linq;
using Torlavex.AIHelper.Utils;
using Newtonsoft.Json;

namespace Torlavex.AIHelper.Impls.Qwen
{
    /// <summary>
    /// 通义千问大模型聊天对话-基于Http的Sse（兼容OpenAI）
    /// 通义大模型平台地址：https://bailian.console.aliyun.com/
    /// 通义模型Api网关地址示例：https://dashscope.aliyuncs.com/compatible-mode/v1/chat/completions
    /// </summary>
    public class QwenChatClient: ChatClientBase<QwenChatClientConfig>
    {
        /// <summary>
        /// As an iterator body, this builds and sends the request only when enumeration starts, and
        /// the response stays open until enumeration ends or the enumerator is disposed.
        /// </summary>
        protected override IEnumerable<ChatResponse> GetReplyUseStreamCore(ChatRequest request, CancellationToken cancelToken)
        {
            var client = HttpClientPool.Instance.Get();

            var jsonData = new Dictionary<string, object>();
            jsonData["model"] = Config.Model;
            //消息体
            var messages = GetAllSendMessages(request).Select(p => new { role = p.Role.ToString().ToLower(), content = p.Content }).ToList();
            jsonData["messages"] = messages;
            //Stream开启
            jsonData["stream"] = true; 
            //请求回答数限制
            var maxTokens = GetMaxTokens(request);
            // This client sends the limit as max_tokens, while the ChatGPT client uses
            // max_completion_tokens.
            jsonData["max_tokens"] = maxTokens;
            //温度范围[0,1]越大越发散，
            if (Config.Temperature.HasValue)
            {
                // Temperature takes precedence: top_p is sent only when Temperature is null, and
                // neither is sent when both are null.
                jsonData["temperature"] = Config.Temperature.Value;
            }
            //核采样阈值，影响输出文本的多样性
            else if (Config.TopP.HasValue)
            {
                jsonData["top_p"] = Config.TopP.Value;
            }

            using (var content = new StringContent(
                JsonConvert.SerializeObject(jsonData),
                Encoding.UTF8,
                "application/json"))
            using (var req = new HttpRequestMessage(HttpMethod.Post, Config.Url))
            {
                req.Headers.Add("Authorization", "Bearer " + Config.ApiKey);
                req.Content = content;
                // Completing on headers lets chunks be yielded while the body still streams;
                // GetResult blocks because an iterator cannot await.
                using (var res = client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, cancelToken).ConfigureAwait(false).GetAwaiter().GetResult())
                using (var stream = res.Content.ReadAsStreamAsync().ConfigureAwait(false).GetAwaiter().GetResult())
                using (var sr = new StreamReader(stream))
                {
                    string dataStr = null;
                    bool firstRes = true;
                    while (true)
                    {
                        // This is checked before each line, so cancellation is noticed only
                        // between reads.
                        if (cancelToken.IsCancellationRequested)
                        {
                            yield return new ChatResponse() { Success = false, MessageState = MessageState.Cancel };
                            yield break;
                        }
                        dataStr = sr.ReadLine()?.Trim();
                        // The sentinel test comes before the "data:" test because the sentinel
                        // line also starts with "data:".
                        if (dataStr == null||dataStr.EndsWith("[DONE]"))
                        {
                            yield break;
                        }
                        else if (dataStr.StartsWith("data:"))
                        {
                            // Strips the five-character "data:" prefix before parsing.
                            var dataJson = JObject.Parse(dataStr.Substring(5).Trim());
                            var result = new ChatResponse() { Success = true };
                            // Absent fields fall back to 0 tokens and empty content, for example
                            // in a usage-only chunk with an empty choices array.
                            result.UsageTokens = (int?)(dataJson.SelectToken("usage.total_tokens")) ?? 0;
                            result.Message.Role = ChatRole.Assistant;
                            result.Message.Content = (string)(dataJson.SelectToken("choices[0].delta.content")) ?? string.Empty;
                            var finishReason = (string)(dataJson.SelectToken("choices[0].finish_reason"));
                            // A "stop" reason gives Completed; otherwise the first chunk is
                            // FirstReply and later ones are Replying.
                            if (finishReason == "stop")
                            {
                                result.MessageState = MessageState.Completed;
                            }
                            else if (firstRes)
                            {
                                result.MessageState = MessageState.FirstReply;
                                firstRes = false;
                            }
                            else
                            {
                                result.MessageState = MessageState.Replying;
                            }
                            yield return result;
                        }
                        else if (!string.IsNullOrWhiteSpace(dataStr))
                        {
                            // A non-blank line that is not an event is treated as an error; blank
                            // separator lines are skipped.
                            break;
                        }
                    }
                    // Only that first non-event line becomes the exception message; the rest of
                    // the body is not read.
                    throw new ChatClientException(dataStr);
                }
            }
        }

    }
}
