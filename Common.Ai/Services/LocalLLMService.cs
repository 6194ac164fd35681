using Microsoft.Extensions.AI;
using OllamaSharp;
using System;

namespace Common.Ai.Services
{
    /// <summary>
    /// 本地 Ollama 服务的对话客户端
    /// </summary>
    public class LocalLLMService
    {
        /// <summary>
        /// OllamaApiClient 本身就是 IChatClient，请求发往 baseUrl 的 /api/chat。本地服务不需要 apiKey。
        /// </summary>
        public IChatClient GetChatClient(string baseUrl, string model, string apiKey)
        {
            return new OllamaApiClient(new Uri(baseUrl), model);
        }
    }
}
