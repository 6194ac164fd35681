using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torlavex.AIHelper.Models;
using Torlavex.AIHelper.Utils;
using System.Text;

namespace Torlavex.AIHelper.Impls.Yiyan
{
    /// <summary>
    /// 百度【文心一言】大模型聊天客户端
    /// 基于 AIP 接口实现大模型对话、文本生成功能
    /// 特性：每次请求前通过 OAuth 鉴权获取 AccessToken
    /// 支持：同步调用、流式输出、自定义模型、系统预设提示词
    /// 继承 ChatClientBase，统一 AI 调用规范
    /// </summary>
    public class YiyanChatClient : ChatClientBase<YiyanChatClientConfig>
    {
        /// <summary>
        /// 客户端唯一标识（GUID）
        /// 用于标识用户会话、区分请求来源、接口必填 user_id
        /// </summary>
        public string ID { get; } = Guid.NewGuid().ToString("N");

        /// <summary>
        /// 文心一言默认换行符：换行符标准【\n】
        /// 用于流式输出拼接、消息换行对齐
        /// </summary>
        public override string NewLine => "\n";

        /// <summary>
        /// 执行文心一言 AIP 聊天接口请求
        /// 核心功能：
        /// 1. 获取 OAuth AccessToken
        /// 2. 构造符合百度 AIP 规范的 JSON 请求体
        /// 3. 发送流式 POST 请求，实时解析返回内容
        /// 4. 自动分类消息状态（首条/生成中/完成）
        /// 5. 支持中途取消请求
        /// </summary>
        /// <param name="request">AI 请求封装对象（消息列表、参数配置）</param>
        /// <param name="cancelToken">请求取消令牌</param>
        /// <returns>流式聊天返回结果 ChatResponse</returns>
        protected override IEnumerable<ChatResponse> GetReplyUseStreamCore(ChatRequest request, CancellationToken cancelToken)
        {
            // 从全局连接池获取 HttpClient，减少创建开销
            var httpClient = HttpClientPool.Instance.Get();

            // 第一步：请求并获取 OAuth accessToken
            // 文心大模型接口必须携带有效的临时访问凭证
            var accessToken = GetAccessToken(httpClient, cancelToken).ConfigureAwait(false).GetAwaiter().GetResult();

            // 构造文心一言最终接口地址 = 接口地址 + 模型名称 + ?access_token=凭证
            var url = $"{Config.Url.TrimEnd('/')}/{Config.Model}?access_token={accessToken}";

            // 用户唯一标识：必须传递 user_id
            // 配置文件自定义 > 客户端自动生成 GUID
            string userId = string.IsNullOrWhiteSpace(Config.UserID) ? ID : Config.UserID;

            // 动态参数字典，用于构建 JSON 请求体
            Dictionary<string, object> data = new Dictionary<string, object>();

            // 获取最大生成Token数
            var maxTokens = GetMaxTokens(request);

            // 文心API 要求消息角色必须为小写：user / assistant
            // 过滤非 System 消息（System 统一走 system 字段）
            var messages = GetAllSendMessages(request)
                .Where(p => p.Role != ChatRole.System)
                .Select(p => new { role = p.Role.ToString().ToLower(), content = p.Content })
                .ToList();

            // The list is rebuilt from the end. The newest message goes in first, then older ones
            // are taken two at a time and kept only as a user-then-assistant pair; an unpaired
            // message drops only itself. For example, [u1,a1,u2,a2,u3] is kept whole, and
            // [u1,a1,u2,u3] keeps u1, a1 and u3.
            var newMessages = new List<object>();

            // 最后一条消息必须是用户消息
            newMessages.Add(messages.Last());
            // Last() throws InvalidOperationException when there is no non-system message.
            messages.RemoveAt(messages.Count - 1);

            // A single leftover oldest message is not sent.
            while (messages.Count >= 2)
            {
                var lastMessage = messages.Last();
                var secondLastMessage = messages[messages.Count - 2];
                messages.RemoveAt(messages.Count - 1);

                // 丢弃未成功请求消息
                if (secondLastMessage.role == ChatRole.User.ToString().ToLower() && lastMessage.role == ChatRole.Assistant.ToString().ToLower())
                {
                    messages.RemoveAt(messages.Count - 1);
                    newMessages.Insert(0, lastMessage);
                    newMessages.Insert(0, secondLastMessage);
                }
            }

            // 组装文心一言接口JSON 请求参数
            data["messages"] = newMessages.ToArray();        // 对话上下文
            data["stream"] = true;                           // 开启流式输出
            // System text comes only from CustomMessageContext, joined with "\n". It is an empty
            // string when there is none.
            data["system"] = string.Join(this.NewLine, CustomMessageContext
                .Where(p => p.Role == ChatRole.System)       // 系统人设 / 全局提示词,多个system要使用\n拼接
                .Select(p => p.Content));
            data["user_id"] = userId;                        // 用户会话标识
            // Output is capped at 2048 tokens, e.g. 800 stays 800 and 4000 becomes 2048.
            data["max_output_tokens"] = maxTokens > 2048 ? 2048 : maxTokens;          // 最大输出Token数

            // Only one of these is sent. TopP goes out only when Temperature is unset.
            if (Config.Temperature.HasValue)
            {
                data["temperature"] = Config.Temperature.Value;     // 随机性
            }
            else if (Config.TopP.HasValue)
            {
                data["top_p"] = Config.TopP.Value;                  // 想象空间设置
            }

            if (Config.PenaltyScore.HasValue)
            {
                data["penalty_score"] = Config.PenaltyScore.Value; // 重复惩罚
            }

            if (Config.DisableSearch.HasValue)
            {
                data["disable_search"] = Config.DisableSearch.Value; // 是否禁用搜索增强
            }

            // 构建 HTTP JSON 请求体
            using (var content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json"))
            // 构建 POST 请求
            using (var req = new HttpRequestMessage(HttpMethod.Post, url))
            {
                req.Content = content;

                // 发送请求，开启 ResponseHeadersRead 获取流式响应
                using (var res = httpClient.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, cancelToken).ConfigureAwait(false).GetAwaiter().GetResult())
                // 流式读取文心一言返回流
                using (var stream = res.Content.ReadAsStreamAsync().ConfigureAwait(false).GetAwaiter().GetResult())
                using (var sr = new StreamReader(stream))
                {
                    string line = null;
                    bool firstRes = true; // 标记是否为本次会话首条响应

                    // 逐行读取 SSE 流数据
                    while (true)
                    {
                        // 外部请求取消，立即中断
                        if (cancelToken.IsCancellationRequested)
                        {
                            // Callers treat this Cancel response as a stop signal, not as an
                            // error.
                            yield return new ChatResponse { Success = false, MessageState = MessageState.Cancel };
                            break;
                        }

                        line = sr.ReadLine()?.Trim();
                        if (line == null) break; // 流结束

                        // SSE 标准数据行以 data: 开头
                        if (line.StartsWith("data:"))
                        {
                            // "data:" is 5 characters long. A line missing "usage", "result" or
                            // "is_end" throws here.
                            var resJson = JObject.Parse(line.Substring(5).Trim());
                            var returnInfo = new ChatResponse
                            {
                                Success = true,
                                UsageTokens = resJson["usage"]["total_tokens"].Value<int>(),
                            };
                            returnInfo.Message.Role = ChatRole.Assistant;
                            returnInfo.Message.Content = resJson["result"].Value<string>();

                            // 判断是否输出结束
                            if (resJson["is_end"].Value<bool>())
                            {
                                returnInfo.MessageState = MessageState.Completed;
                            }
                            else if (firstRes)
                            {
                                returnInfo.MessageState = MessageState.FirstReply;
                                firstRes = false;
                            }
                            else
                            {
                                returnInfo.MessageState = MessageState.Replying;
                            }

                            yield return returnInfo;
                        }
                        else if (!string.IsNullOrWhiteSpace(line))
                        {
                            // Any non-empty line not starting with "data:" is treated as an error
                            // body and thrown with its text. Blank separator lines are skipped.
                            throw new ChatClientException(line);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 向百度授权地址申请 OAuth 临时 AccessToken
        /// 文心一言接口所有请求都必须携带有效 access_token
        /// </summary>
        /// <param name="httpClient">HTTP 客户端</param>
        /// <param name="cancelToken">取消令牌</param>
        /// <returns>OAuth 临时访问凭证 access_token</returns>
        private async Task<string> GetAccessToken(HttpClient httpClient, CancellationToken cancelToken)
        {
            // 拼接 OAuth 2.0 客户端模式授权请求
            string url = $"{Config.TokenUrl}?grant_type=client_credentials&client_id={Config.ApiKey}&client_secret={Config.SecretKey}";

            // 封装POST请求
            using (var req = new HttpRequestMessage(HttpMethod.Post, url))
            using (var res = await httpClient.SendAsync(req, cancelToken).ConfigureAwait(false))
            {
                // 解析 JSON 提取 access_token 字段
                return JObject.Parse(await res.Content.ReadAsStringAsync().ConfigureAwait(false))["access_token"].Value<string>();
            }
        }
    }
}
