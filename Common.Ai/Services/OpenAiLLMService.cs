using Microsoft.Extensions.AI;
using OpenAI;
using OpenAI.Chat;
using System;
using System.ClientModel;

namespace Common.Ai.Services
{
    /// <summary>
    /// OpenAI 兼容接口的对话客户端
    /// </summary>
    public class OpenAiLLMService
    {
        public IChatClient GetChatClient(string baseUrl, string model, string apiKey)
        {
            // The Endpoint option sends requests to baseUrl instead of the default OpenAI address,
            // so any OpenAI-compatible server can be used.
            var client = new OpenAIClient(new ApiKeyCredential(apiKey), new OpenAIClientOptions { Endpoint = new Uri(baseUrl) });
            return client.GetChatClient(model).AsIChatClient();
        }

        /// <summary>
        /// 直接创建单个模型的 ChatClient
        /// </summary>
        public IChatClient GetDirectChatClient(string baseUrl, string model, string apiKey)
        {
            // Gives the same kind of client as GetChatClient, built without an intermediate
            // OpenAIClient.
            return new ChatClient(model, new ApiKeyCredential(apiKey), new OpenAIClientOptions { Endpoint = new Uri(baseUrl) }).AsIChatClient();
        }
    }
}
