/*
 * Hands out chat clients, chat client wrappers and document creators built from a
 * ChatClientConfig, through one shared instance. The plain and typed client methods pass the
 * config to its own virtual CreateChatClient, so the config's concrete type decides which client
 * is built. The versioned helpers only fill a fixed endpoint URL and model name around the
 * caller's three credentials, then take the same path. The factory keeps no state of its own, so
 * concurrent calls share nothing through it.
 */
using System;
using Torlavex.AIHelper.Impls;
using Torlavex.AIHelper.Impls.Spark;
using Torlavex.AIHelper.Impls.Yiyan;
using Torlavex.AIHelper.Models;

namespace Torlavex.AIHelper
{
    /// <summary>
    /// Ai助手工厂类。
    /// </summary>
    public class AIHelperFactory
    {
        /// <summary>
        /// Lazy with no factory delegate builds the instance through the public parameterless
        /// constructor on first access, and its default mode lets only one thread run that
        /// construction.
        /// </summary>
        private static readonly Lazy<AIHelperFactory> s_r_instance = new Lazy<AIHelperFactory>();

        /// <summary>
        /// 获取AIHelperFactory的静态实例。
        /// </summary>
        public static AIHelperFactory Instance => s_r_instance.Value;

        /// <summary>
        /// 创建聊天客户端对象。
        /// </summary>
        /// <param name="config">聊天客户端的配置对象。</param>
        /// <returns>返回聊天客户端对象。</returns>
        public IChatClient CreateChatClient(ChatClientConfig config)
        {
            // For a base-typed config this copies the settings into the recorded concrete config
            // type and dispatches there; a config whose recorded type is ChatClientConfig itself
            // ends in NotSupportedException.
            return config.CreateChatClient();
        }

        /// <summary>
        /// 创建聊天客户端包装器实例。
        /// </summary>
        /// <param name="config">聊天客户端的配置对象。</param>
        /// <returns>返回聊天客户端包装器实例。</returns>
        public IChatClientWrapper CreateChatClientWrapper(ChatClientConfig config)
        {
            // Every call returns a new wrapper; nothing is cached or shared between calls.
            return new ChatClientWrapper(config);
        }

        /// <summary>
        /// 根据提供的配置创建一个文档创建器。
        /// </summary>
        /// <param name="config">用于配置文档创建器的设置。</param>
        /// <returns>返回一个实现了IDocumentCreator接口的文档创建器实例。</returns>
        public IDocumentCreator CreateDocumentCreator(ChatClientConfig config)
        {
            // Every call returns a new creator built from the given config.
            return new DocumentCreator(config);
        }

        /// <summary>
        /// 创建讯飞星火聊天客户端对象。
        /// </summary>
        /// <param name="config">聊天客户端的配置对象。</param>
        /// <returns>返回讯飞星火聊天客户端对象。</returns>
        public IChatClient CreateSparkChatClient(SparkChatClientConfig config)
        {
            // Same dispatch as CreateChatClient, with the parameter typed to the subclass.
            return config.CreateChatClient();
        }

        /// <summary>
        /// 创建讯飞星火v1.5聊天客户端对象。
        /// </summary>
        /// <param name="appid">聊天客户端的应用ID。</param>
        /// <param name="apiSecret">聊天客户端的应用密钥。</param>
        /// <param name="apiKey">聊天客户端的应用密钥。</param>
        public IChatClient CreateSparkChatClientV1_5(string appid, string apiSecret, string apiKey)
        {
            // MaxTokens is left unset here, so GetMaxTokens in the base client falls back to the
            // request value or 1024.
            return CreateSparkChatClient(new SparkChatClientConfig()
            {
                Url = "https://spark-api.xf-yun.com/v1.1/chat",
                Model = "general",
                AppId = appid,
                ApiSecret = apiSecret,
                ApiKey = apiKey
            });
        }

        /// <summary>
        /// 创建讯飞星火v2聊天客户端对象。
        /// </summary>
        /// <param name="appid">聊天客户端的应用ID。</param>
        /// <param name="apiSecret">聊天客户端的应用密钥。</param>
        /// <param name="apiKey">聊天客户端的应用密钥。</param>
        public IChatClient CreateSparkChatClientV2(string appid, string apiSecret, string apiKey)
        {
            // Differs from the other versioned helpers only in the endpoint path and the model
            // name.
            return CreateSparkChatClient(new SparkChatClientConfig()
            {
                Url = "https://spark-api.xf-yun.com/v2.1/chat",
                Model = "generalv2",
                AppId = appid,
                ApiSecret = apiSecret,
                ApiKey = apiKey
            });
        }

        /// <summary>
        /// 创建讯飞星火v3聊天客户端对象。
        /// </summary>
        /// <param name="appid">聊天客户端的应用ID。</param>
        /// <param name="apiSecret">聊天客户端的应用密钥。</param>
        /// <param name="apiKey">聊天客户端的应用密钥。</param>
        public IChatClient CreateSparkChatClientV3(string appid, string apiSecret, string apiKey)
        {
            // Differs from the other versioned helpers only in the endpoint path and the model
            // name.
            return CreateSparkChatClient(new SparkChatClientConfig()
            {
                Url = "https://spark-api.xf-yun.com/v3.1/chat",
                Model = "generalv3",
                AppId = appid,
                ApiSecret = apiSecret,
                ApiKey = apiKey
            });
        }
        
        /// <summary>
        /// 创建文心一言聊天客户端对象。
        /// </summary>
        /// <param name="config">聊天客户端的配置对象。</param>
        /// <returns>返回文心一言聊天客户端对象。</returns>
        public IChatClient CreateYiyanChatClient(YiyanChatClientConfig config)
        {
            // Same dispatch as CreateChatClient, with the parameter typed to the subclass.
            return config.CreateChatClient();
        }
    }
}
