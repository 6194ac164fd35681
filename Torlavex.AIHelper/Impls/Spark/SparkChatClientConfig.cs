/*
 * Holds the configuration for SparkChatClient, with each value kept through the base Set and
 * GetOrDefault under its property name. AppId, ApiKey and ApiSecret default to empty strings and
 * feed the signed connection URL and the request header. Temperature, TopK, ChatID and UserID
 * default to null, and the client then uses 0.5, 4 and its own ID. Domain has no storage of its
 * own: it reads and writes Model, so setting either one changes both. CreateChatClient returns a
 * new SparkChatClient initialised from this instance.
 */
using Torlavex.AIHelper.Models;

namespace Torlavex.AIHelper.Impls.Spark
{
    /// <summary>
    /// 说明：讯飞星火大模型 
    /// 开放平台地址：https://console.xfyun.cn/services/bmx1
    /// 消息通讯请求地队：https://spark-api.xf-yun.com/v3.5/chat
    /// Web文档：https://www.xfyun.cn/doc/spark/Web.html#_1-%E6%8E%A5%E5%8F%A3%E8%AF%B4%E6%98%8E
    /// </summary>

    public class SparkChatClientConfig : ChatClientConfig
    {
        /// <summary>
        /// 模型Id，旗舰版：generalv3.5  Max版：general
        /// </summary>
        public string Domain { get => Model; set => Model = value; }

        /// <summary>
        /// 应用Id
        /// </summary>
        public string AppId { get => this.GetOrDefault(nameof(AppId), string.Empty); set => Set(nameof(AppId), value); }

        /// <summary>
        /// 应用秘钥
        /// </summary>
        public string ApiSecret { get => this.GetOrDefault(nameof(ApiSecret), string.Empty); set => Set(nameof(ApiSecret), value); }

        /// <summary>
        /// 应用Key
        /// </summary>
        public string ApiKey { get => this.GetOrDefault(nameof(ApiKey), string.Empty); set => Set(nameof(ApiKey), value); }

        /// <summary>
        /// 核采样阈值。该值决定模型输出token的影响范围，例如：传入0.5时，模型在产生输出时，会考虑前50%的概率分布。取值为[0,1]，默认值为0.5
        /// <para>取值范围：[0,1]，默认值为0.5</para>
        /// </summary>
        public float? Temperature { get => this.GetOrDefault<float?>(nameof(Temperature), default); set => Set(nameof(Temperature), value); }

        /// <summary>
        /// 从k个候选中随机选择⼀个（⾮等概率）。取值为[1，6]，默认为4
        /// </summary>
        public int? TopK { get => this.GetOrDefault<int?>(nameof(TopK), default); set => Set(nameof(TopK), value); }

        /// <summary>
        /// 该参数为多轮会话历史记录的标记Id（可以理解为会话ID），用于关联多轮会话的问答历史记录。字段不传默认单轮会话
        /// </summary>
        public string ChatID { get => this.GetOrDefault<string>(nameof(ChatID), default); set => Set(nameof(ChatID), value); }

        /// <summary>
        /// 用于关联用户的状态。每个调用方自行确保member_id的唯一性。
        /// <para>取值范围: [1，1024]字符，如果不传会默认设定一个唯一的不会重复</para>
        /// </summary>
        public string UserID { get => this.GetOrDefault<string>(nameof(UserID), default); set => Set(nameof(UserID), value); }

        /// <summary>
        /// Each call creates a separate client with its own ID, which is used whenever ChatID or
        /// UserID is blank.
        /// </summary>
        public override IChatClient CreateChatClient()
        {
            var res = new SparkChatClient();
            res.Init(this);
            return res;
        }
    }
}
