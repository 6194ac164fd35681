/*
 * Holds the request options for an OpenAI chat client as properties on a Models.ChatClientConfig
 * subclass. Each property reads and writes through the base GetOrDefault and Set methods, using
 * its own name as the key and passing a default value. The default is null for every property
 * except Url, which overrides a base member and falls back to the public chat completions
 * endpoint. CreateChatClient is the factory that turns the finished configuration into a working
 * client.
 */
using System.Collections.Generic;

namespace Torlavex.AIHelper.Impls.ChatGpt
{
    /// <summary>
    ///  <a href="https://platform.openai.com/docs/api-reference/chat/create">https://platform.openai.com/docs/api-reference/chat/create</a>
    /// </summary>
    public class ChatGptChatClientConfig : Models.ChatClientConfig
    {
        #region 配置项
        /// <summary>
        /// OpenAiKey
        /// </summary>
        public string ApiKey { get => GetOrDefault<string>(nameof(ApiKey), null); set => Set(nameof(ApiKey), value); }
        /// <summary>
        /// 接口地址
        /// </summary>
        public override string Url { get => GetOrDefault<string>(nameof(Url), "https://api.openai.com/v1/chat/completions"); set => Set(nameof(Url), value); }
        /* 可以不处理的配置项，或者在ChatClient里已经自动处理了的配置项 */
        /// <summary>
        /// 它是一种模型参数，你可以用它来影响生成的文本。它的值是一个浮点数，其范围是-2.0到2.0之间。通常，正数倾向于生成新的主题，而负数则倾向于在生成的文本中返回已经出现过的主题。（比如你提供了一个Few-shot，如果你是想让模型在它的输出中重复先前提供的短语，那么你可能希望为你的应用程序使用较高的频率惩罚）
        /// </summary>
        public float? FrequencyPenalty { get => GetOrDefault<float?>(nameof(FrequencyPenalty), null); set => Set(nameof(FrequencyPenalty), value); }
        /// <summary>
        /// 这个参数是一个字典，可以将一个或多个词语映射到正偏差或负偏差的值上。
        /// 正偏差的值意味着该词语更有可能被包含在生成的文本中，而负偏差的值意味着该词语更不可能被包含在生成的文本中。这使得能够有选择地影响生成的文本中特定词语的出现概率。
        /// 比如，如果你设置 { "Apple": 2.0, "Banana": -1.0 }，那么就意味着在生成的文本中，“Apple”更有可能被包含，而“Banana”更少可能被包含。
        /// </summary>
        public Dictionary<string, int>? LogitBias { get => GetOrDefault<Dictionary<string, int>?>(nameof(LogitBias), null); set => Set(nameof(LogitBias), value); }
        /// <summary>
        /// 这个参数设置为真时会返回每个输出token的对数概率，然后将其添加到响应的内容部分。
        /// </summary>
        public bool? Logprobs { get => GetOrDefault<bool?>(nameof(Logprobs), null); set => Set(nameof(Logprobs), value); }
        /// <summary>
        /// 这个参数是一个整数，范围在0到20之间，它指定每个输出位置最有可能返回的token数量，每个都附带一个对数概率。仅当设置了logprobs参数为真时，此参数才可用。
        /// </summary>
        public int? TopLogprobs { get => GetOrDefault<int?>(nameof(TopLogprobs), null); set => Set(nameof(TopLogprobs), value); }
        /// <summary>
        /// 这个参数定义了为每个输入消息生成的聊天完成选择数量。注意，你将根据所有生成的输出token的总数计费，因此增加n值将导致增加需要生成的token数量，进而增加成本。
        /// </summary>
        public int? N { get => GetOrDefault<int?>(nameof(N), null); set => Set(nameof(N), value); }
        /// <summary>
        /// 这个参数同样是一种模型参数，它影响生成文本中话题的新颖性。它的值也是一个浮点数，范围也在-2.0到2.0之间。
        /// 正数倾向于让模型谈论新的话题，而负数则倾向于让模型返回已经在生成的文本中出现过的话题。
        /// (记忆惩罚，也就是是否要模型引用新区已出现的内容)
        /// </summary>
        public float? PresencePenalty { get => GetOrDefault<float?>(nameof(PresencePenalty), null); set => Set(nameof(PresencePenalty), value); }
        /// <summary>
        /// 确定一个对象所应模型输出的格式。<br />
        /// 将此设置为{ "type": "json_object" }将启用JSON模式，这将保证由模型生成的消息是有效的JSON。<br />
        /// 注意：使用JSON模式时，你还必须通过系统或用户消息指示模型生成JSON。如果没有这样做，模型可能会生成无休正的空白流，导致请求似乎无休止地执行。
        /// </summary>
        public string? ResponseFormat { get => GetOrDefault<string?>(nameof(ResponseFormat), null); set => Set(nameof(ResponseFormat), value); }
        /// <summary>
        /// 这个参数是一个整数，它用于确保模型生成的结果的确定性。如果指定了种子，那么模型会尽量为重复的请求提供相同的结果。但是，结果的确定性并不保证，因此你应该参考system_fingerprint响应参数来监控后端的变化。
        /// </summary>
        public int? Seed { get => GetOrDefault<int?>(nameof(Seed), null); set => Set(nameof(Seed), value); }
        /// <summary>
        /// 这是一个最高支持4个元素的数组，该参数的作用是当遇到数组中列出的任何一个词组或词语时，模型的生成行为将停止。这对于禁用在文本生成过程中特定词或短语的出现非常有用。
        /// </summary>
        public string[]? Stop { get => GetOrDefault<string[]?>(nameof(Stop), null); set => Set(nameof(Stop), value); }
        /// <summary>
        /// 这是一个介于0和1之间的参数，默认值为1。此参数影响模型生成概率分布的方式。更高的值（例如0.8）将使输出更随机，而较低的值（如0.2）将使输出更集中和确定性。不建议同时修改温度和topp，因为它们共同控制概率分布的宽度。在大多数情况下，通常修改其中一个就足够了。
        /// </summary>
        public float? Temperature { get => GetOrDefault<float?>(nameof(Temperature), null); set => Set(nameof(Temperature), value); }
        /// <summary>
        /// 这个参数影响模型的采样过程。如果你将它设置为0.1，那么只有组成前10%概率质量的词汇会被考虑。一般来说，我们建议修改这个参数或温度参数，但不建议同时修改两者
        /// </summary>
        public float? TopP { get => GetOrDefault<float?>(nameof(TopP), null); set => Set(nameof(TopP), value); }
        /// <summary>
        /// 这是一个可选的参数，可以代表最终用户，帮助OpenAI检测并关注可能的滥用行为。这对于监控是否存在潜在的不良行为者以及采取相应的行动大有裨益。
        /// </summary>
        public string? User { get => GetOrDefault<string?>(nameof(User), null); set => Set(nameof(User), value); }
        #endregion
        /// <inheritdoc/>
        public override IChatClient CreateChatClient()
        {
            // Each call builds a new ChatGptChatClient, so clients created from the same
            // configuration object do not share an instance.
            var client = new ChatGptChatClient();
            // Init receives this configuration object itself, so the settings applied are the ones
            // held on this object when the call is made. Settings changed afterwards are not
            // applied again by this method.
            client.Init(this);
            // The client is returned already initialized, so callers do not need to call Init
            // themselves before using it.
            return client;
        }
    }
}
