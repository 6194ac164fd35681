/*
 * Talks to the Spark chat service over a WebSocket rather than HTTP streaming. GetAuthUrl signs
 * the host, an RFC 1123 date and the request line with HMAC-SHA256 under ApiSecret and puts the
 * signature, date and host into the query string. GetReplyUseStreamCore connects to that URL and
 * sends one JSON frame built from the JsonRequest classes. It then turns each received frame into
 * a ChatResponse until the service reports the final status, an error code, a close or a
 * cancellation. ExecuteWhenNotCancel wraps each blocking socket call so that a cancellation
 * becomes a yielded Cancel response rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.WebSockets;
using System.Threading;
using Torlavex.AIHelper.Models;
using Newtonsoft.Json;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace Torlavex.AIHelper.Impls.Spark
{
    /// <summary>
    /// 说明：讯飞星火大模型 
    /// 开放平台地址：https://console.xfyun.cn/services/bmx1
    /// 消息通讯请求地队：https://spark-api.xf-yun.com/v3.5/chat
    /// Web文档：https://www.xfyun.cn/doc/spark/Web.html#_1-%E6%8E%A5%E5%8F%A3%E8%AF%B4%E6%98%8E
    /// </summary>
    public class SparkChatClient : ChatClientBase<SparkChatClientConfig>
    {
        //用于记录聊天ID避免会话串联
        public string ID { get; } = Guid.NewGuid().ToString("N");

        /// <summary>
        /// Replaces the base line separator with a bare line feed for this client.
        /// </summary>
        public override string NewLine => "\n";

        /// <summary>
        /// Maps Assistant to "assistant" and every other role to "user", so only those two role
        /// strings are ever sent.
        /// </summary>
        private string GetRoleString(ChatRole role)
        {
            if (role == ChatRole.Assistant)
            {
                return "assistant";
            }
            else
            {
                return "user";
            }
        }

        /// <summary>
        /// Runs a blocking socket step and returns true on success. It returns false with a Cancel
        /// response in res when IsCancelException recognises the exception, and rethrows anything
        /// else. The response comes back through an out parameter because C# does not allow yield
        /// return inside a try block that has a catch clause.
        /// </summary>
        protected bool ExecuteWhenNotCancel(Action action, out ChatResponse res)
        {
            res = null;
            try
            {
                action();
                return true;
            }
            catch (Exception ex)
            {
                if (IsCancelException(ex))
                {
                    res = new ChatResponse()
                    {
                        Success = false,
                        MessageState = MessageState.Cancel
                    };
                    res.Message.Content = string.Empty;
                    res.Message.Role = ChatRole.Assistant;
                    return false;
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// The signed text is the lines "host: &lt;host&gt;", "date: &lt;date&gt;" and "GET
        /// &lt;path&gt; HTTP/1.1" joined by line feeds. The same date must also appear in the
        /// query, so it is formatted only once.
        /// </summary>
        private string GetAuthUrl()
        {
            var nowStr = DateTime.UtcNow.ToString("r");
            var uri = new Uri(Config.Url);

            var builder = new StringBuilder("host: ").Append(uri.Host).Append("\n")
                .Append("date: ").Append(nowStr).Append("\n")
                .Append("GET ").Append(uri.LocalPath).Append(" HTTP/1.1");

            var signature = HmacSHA256(Config.ApiSecret, builder.ToString());

            var authorizationOrigin = $"api_key=\"{Config.ApiKey}\", algorithm=\"{"hmac-sha256"}\", headers=\"{"host date request-line"}\", signature=\"{signature}\"";

            // Any query string already on Config.Url is dropped, since only scheme, host, port and
            // path are kept.
            var authUrl = uri.Scheme + "://" + uri.Authority + uri.LocalPath;

            // The authorization value is the whole api_key/algorithm/headers/signature string,
            // Base64-encoded from UTF-8.
            var authorization = "authorization=" + Convert.ToBase64String(Encoding.UTF8.GetBytes(authorizationOrigin));
            // Percent-encodes the only non-alphanumeric characters an RFC 1123 date contains:
            // spaces, colons and commas.
            nowStr = nowStr.Replace(" ", "%20").Replace(":", "%3A").Replace(",", "%2C");
            var date = "date=" + nowStr;

            // Uses uri.Host without a port, matching the signed host line, while the base URL
            // keeps any port through Authority.
            var host = "host=" + uri.Host;

            authUrl += "?" + authorization + "&" + date + "&" + host;
            return authUrl;
        }

        /// <summary>
        /// Returns the Base64 of HMAC-SHA256 over the UTF-8 data, keyed with the UTF-8 bytes of the
        /// secret.
        /// </summary>
        private string HmacSHA256(string apiSecretIsKey, string data)
        {
            var hmacsha256 = new HMACSHA256(Encoding.UTF8.GetBytes(apiSecretIsKey));
            var bytes = Encoding.UTF8.GetBytes(data);
            var hash = hmacsha256.ComputeHash(bytes);
            hmacsha256.Clear();
            return Convert.ToBase64String(hash);
        }

        /// <summary>
        /// As an iterator, nothing connects until enumeration starts, and the socket is disposed
        /// when enumeration ends or the enumerator is disposed.
        /// </summary>
        protected override IEnumerable<ChatResponse> GetReplyUseStreamCore(ChatRequest request, CancellationToken cancelToken)
        {
            var url = GetAuthUrl();
            // Http替换成WebSocket
            var wsUrl = url.Replace("http://", "ws://").Replace("https://", "wss://");

            // Unset values fall back to temperature 0.5 and top_k 4.
            var temperature = Config.Temperature ?? 0.5f;
            var topK = Config.TopK ?? 4;
            var maxToken = GetMaxTokens(request);
            var chatId = string.IsNullOrWhiteSpace(Config.ChatID) ? ID : Config.ChatID;
            // Both the chat id and the user id fall back to this instance's ID, a 32-character hex
            // GUID, when the config value is blank.
            var uid = string.IsNullOrWhiteSpace(Config.UserID) ? ID : Config.UserID;

            using (var webSocket = new ClientWebSocket())
            {
                //连接到WebSocket
                if (!ExecuteWhenNotCancel(() => webSocket.ConnectAsync(new Uri(wsUrl), cancelToken).Wait(), out var clientRes))
                {
                    yield return clientRes;
                    yield break;
                }
                var requestJson = new JsonRequest();
                requestJson.header = new Header()
                {
                    app_id = Config.AppId,
                    uid = uid
                };
                // max_tokens is capped at 4096, so a limit of 8000 is sent as 4096 while 2000 is
                // sent unchanged.
                requestJson.parameter = new Parameter()
                {
                    chat = new Chat
                    {
                        domain = Config.Domain,
                        temperature = temperature,
                        top_k = topK,
                        max_tokens = maxToken > 4096 ? 4096 : maxToken,
                        chat_id = chatId
                    }
                };
                requestJson.payload = new Payload()
                {
                    message = new Message()
                    {
                        text = new List<Content>()
                    }
                };
                // Every message returned by GetAllSendMessages goes into the single frame in the
                // same order.
                foreach (var item in GetAllSendMessages(request))
                {
                    requestJson.payload.message.text.Add(new Content
                    {
                        role = GetRoleString(item.Role),
                        content = item.Content,
                    });
                }

                var frameJsonStr = JsonConvert.SerializeObject(requestJson);
                var frameData = Encoding.UTF8.GetBytes(frameJsonStr);

                //发送请求
                if (!ExecuteWhenNotCancel(
                    () => webSocket.SendAsync(
                        new ArraySegment<byte>(frameData),
                        WebSocketMessageType.Text,
                        true,
                        cancelToken).Wait(),
                    out clientRes))
                {
                    yield return clientRes;
                    yield break;
                }

                //响应数据
                WebSocketReceiveResult result = null;
                // A reply frame longer than the 1024-byte buffer arrives over several receives;
                // they are gathered until EndOfMessage and the whole frame is parsed.
                var receiveBuffer = new byte[1024];
                var received = new System.IO.MemoryStream();
                // The lambda writes both result and received, which the loop reads after each
                // call; the stream is emptied first so that each parse sees exactly one frame.
                Action receive = () =>
                {
                    received.SetLength(0);
                    do
                    {
                        // .Result blocks on the receive, and only the result.Count bytes filled by
                        // this piece are appended.
                        result = webSocket.ReceiveAsync(new ArraySegment<byte>(receiveBuffer), cancelToken).Result;
                        received.Write(receiveBuffer, 0, result.Count);
                    } while (!result.EndOfMessage);
                };
                //接受响应
                if (!ExecuteWhenNotCancel(receive, out clientRes))
                {
                    yield return clientRes;
                    yield break;
                }
                while (true)
                {
                    // Binary frames are neither parsed nor allowed to end the loop; the next
                    // receive simply follows.
                    if (result.MessageType == WebSocketMessageType.Text)
                    {
                        var results = new ChatResponse();
                        results.Message.Role = ChatRole.Assistant;
                        var receivedMessage = Encoding.UTF8.GetString(received.ToArray());
                        var jsonObject = JObject.Parse(receivedMessage);
                        // A non-zero header code is an error: its raw JSON becomes ErrorMessage
                        // and the sequence ends.
                        var code = (int)jsonObject["header"]["code"];
                        if (code == 0)
                        {
                            // Status 0 marks the first piece, 2 the last and any other value a
                            // middle piece, so statuses 0, 1, 2 yield FirstReply, Replying,
                            // Completed.
                            var status = (int)jsonObject["payload"]["choices"]["status"];
                            var resultContent = (string)jsonObject["payload"]["choices"]["text"][0]["content"];

                            results.Success = true;
                            results.Message.Content = resultContent;
                            // Tokens default to 0 when the frame carries no usage.
                            results.UsageTokens = (int?)(jsonObject.SelectToken("payload.usage.text.total_tokens")) ?? 0;
                            if (status == 2)
                            {
                                results.MessageState = MessageState.Completed;
                                yield return results;
                                break;
                            }
                            else
                            {
                                results.MessageState = status == 0 ? MessageState.FirstReply : MessageState.Replying;
                                yield return results;
                            }
                        }
                        else
                        {
                            results.Success = false;
                            results.ErrorMessage = receivedMessage;
                            yield return results;
                            break;
                        }
                    }
                    else if (result.MessageType == WebSocketMessageType.Close)
                    {
                        // A close frame ends the sequence without a final response.
                        break;
                    }

                    // A cancellation during a later receive yields the Cancel response and leaves
                    // the loop.
                    if (!ExecuteWhenNotCancel(receive, out clientRes))
                    {
                        yield return clientRes;
                        break;
                    }
                    // Stops once the latest receive reports a close status from the server.
                    if (result.CloseStatus.HasValue)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// After the base reset, stores a fresh GUID as Config.ChatID, so later requests send that
        /// id instead of this instance's ID.
        /// </summary>
        public override void NewChat()
        {
            base.NewChat();
            Config.ChatID = Guid.NewGuid().ToString("N");
        }
    }

    /// <summary>
    /// 发送参数类
    /// </summary>
    class JsonRequest
    {
        /// <summary>
        /// Property names are serialized as written, so each name here is a JSON key of the request
        /// frame, and renaming one changes what is sent.
        /// </summary>
        public Header header { get; set; }
        public Parameter parameter { get; set; }
        public Payload payload { get; set; }
    }

    class Header
    {
        public string app_id { get; set; }
        public string uid { get; set; }
    }

    class Parameter
    {
        public Chat chat { get; set; }
    }

    class Chat
    {
        public string domain { get; set; }
        /// <summary>
        /// The config holds a float, which is widened to double on assignment.
        /// </summary>
        public double temperature { get; set; }
        public int top_k { get; set; }
        public int max_tokens { get; set; }

        /// <summary>
        /// Carries Config.ChatID or the client ID, as chosen in GetReplyUseStreamCore.
        /// </summary>
        public string chat_id { get; set; }
    }

    class Payload
    {
        public Message message { get; set; }
    }

    class Message
    {
        /// <summary>
        /// Holds the conversation as an ordered list, with one entry added per message.
        /// </summary>
        public List<Content> text{ get; set; }
    }

    class Content
    {
        public string role { get; set; }
        public string content { get; set; }
    }
}
