/*
 * Sends a chat request to an OpenAI-style chat completions endpoint and turns the
 * server-sent-event reply into a lazy sequence of ChatResponse chunks. The JSON body is built from
 * the config and the request's messages and posted with a bearer key, and the reply is read line
 * by line as it arrives. Each "data:" line becomes one response whose state moves from FirstReply
 * through Replying to Completed. A "[DONE]" line or the end of the stream ends the sequence, while
 * any other non-blank line is treated as an error body and thrown as ChatClientException.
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

namespace Torlavex.AIHelper.Impls.ChatGpt
{
    /// <summary>
    /// ChatGpt聊天对话-基于Http的Sse
    /// Openai提供的接口，具备多模态
    /// Api地址：https://api.openai.com/v1/chat/completions
    /// 官网地址：https://openai.com/
    /// </summary>
    public class ChatGptChatClient : ChatClientBase<ChatGptChatClientConfig>
    {
        /// <summary>
        /// 对应OpenAI请求的user参数，用来确定不同用，防止通过API不同请求滥用
        /// </summary>
        public string UserId { get; set; } = null;

        /// <summary>
        /// Because this is an iterator, nothing below runs until the caller starts enumerating, not
        /// even building the request; the response and reader stay open until enumeration ends or
        /// the enumerator is disposed.
        /// </summary>
        protected override IEnumerable<ChatResponse> GetReplyUseStreamCore(ChatRequest request,CancellationToken cancelToken)
        {
            var client = HttpClientPool.Instance.Get();

            var jsonData = new Dictionary<string, object>();
            jsonData["model"] = Config.Model;
            //消息体
            var messages=GetAllSendMessages(request).Select(p => new { role = p.Role.ToString().ToLower(), content = p.Content }).ToList();
            // Roles are sent as lower-cased enum names, so ChatRole.Assistant goes out as
            // "assistant".
            jsonData["messages"] = messages;
            //Stream开启
            jsonData["stream"] = true; 

            /*当将其设置 时true，将在单独的消息中发送额外的块data: [DONE]，该消息包含使用统计代币cchunk。区块上的choices字段将是一个空数组，所有其他区块也将包括一个usage字段，其中包含到目前为止的代币统计数据。每个其他块epdelta上usage都是一个值。*/
            jsonData["stream_options"] = new { include_usage = true }; 
            
            //值仅与 OpenAI 监控和检测滥用相关。
            var userId = string.IsNullOrWhiteSpace(Config.User)?UserId:Config.User;
            // Config.User is used when it is non-blank; otherwise the UserId property is sent,
            // which may be null.
            jsonData["user"]= userId;
            //请求回答数限制
            var maxTokens = GetMaxTokens(request);
            jsonData["max_completion_tokens"] = maxTokens;
            //温度范围[0,1]越大越发散，
            if (Config.Temperature.HasValue)
            {
                // Only one sampling setting is sent: with Temperature 0.7 and TopP 0.9 both set,
                // only temperature 0.7 goes out, and TopP is used only when Temperature is null.
                jsonData["temperature"] = Config.Temperature.Value;
            }
            //核采样阈值，影响输出文本的多样性
            else if(Config.TopP.HasValue)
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
                // ResponseHeadersRead returns as soon as the headers arrive, so chunks can be
                // yielded while the body is still streaming; GetResult blocks because an iterator
                // cannot await.
                using (var res = client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, cancelToken).ConfigureAwait(false).GetAwaiter().GetResult())
                using (var stream = res.Content.ReadAsStreamAsync().ConfigureAwait(false).GetAwaiter().GetResult())
                using(var sr=new StreamReader(stream))
                {
                    string dataStr = null;
                    // Records whether a chunk has yet been labelled FirstReply.
                    bool firstRes = true;
                    while(true)
                    {
                        // Cancellation is checked only between lines, so it takes effect after the
                        // current ReadLine returns.
                        if(cancelToken.IsCancellationRequested)
                        {
                            yield return new ChatResponse() { Success = false, MessageState = MessageState.Cancel };
                            yield break;
                        }
                        dataStr = sr.ReadLine()?.Trim();
                        // End of stream (null) or the "[DONE]" sentinel ends the sequence
                        // normally; this test comes before the "data:" test because the sentinel
                        // line itself begins with "data:".
                        if (dataStr==null|| dataStr.EndsWith("[DONE]"))
                        {
                            yield break;
                        }
                        else if(dataStr.StartsWith("data:"))
                        {
                            // Substring(5) strips the five-character "data:" prefix, and Trim
                            // removes the space after it.
                            var dataJson = JObject.Parse(dataStr.Substring(5).Trim());
                            var result = new ChatResponse() { Success = true };
                            // Missing fields fall back to 0 tokens and empty strings, so a
                            // usage-only chunk whose choices array is empty still produces a
                            // response with empty Content.
                            result.UsageTokens = (int?)(dataJson.SelectToken("usage.total_tokens")) ?? 0;
                            result.Message.Role = ChatRole.Assistant;
                            result.Message.Content = (string)(dataJson.SelectToken("choices[0].delta.content")) ?? string.Empty;
                            result.Message.ReasoningContent= (string)(dataJson.SelectToken("choices[0].delta.reasoning_content")) ?? string.Empty;
                            var finishReason = (string)(dataJson.SelectToken("choices[0].finish_reason"));
                            // A "stop" finish reason gives Completed even on the very first chunk,
                            // and firstRes then stays true; any other chunk is FirstReply once and
                            // Replying afterwards, including a trailing chunk whose finish reason
                            // is null.
                            if(finishReason== "stop")
                            {
                                result.MessageState = MessageState.Completed;
                            }
                            else if(firstRes)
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
                        else if(! string.IsNullOrWhiteSpace(dataStr))
                        {
                            // A non-blank line that is neither an event nor the sentinel is taken
                            // as the start of an error body; the blank lines that separate events
                            // are skipped.
                            break;
                        }
                    }
                    // The offending line plus the rest of the body become the exception message,
                    // so an error JSON returned in place of a stream is reported whole.
                    dataStr += sr.ReadToEnd();
                    throw new ChatClientException(dataStr);
                }
            }
        }

    }
}
