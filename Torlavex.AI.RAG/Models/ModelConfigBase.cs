using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Threading.Tasks;

namespace Torlavex.AI.RAG.Models
{
    /// <summary>
    /// 知识库的模型配置（保存在 Repository.ModelCfg）
    /// </summary>
    public abstract class ModelConfigBase
    {
        /// <summary>
        /// Shared, so every FromJson call uses the same binder and type handling.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            SerializationBinder = new OwnTypesBinder(),
        };

        /// <summary>
        /// 从 JSON 还原配置。根对象未写类型时按 ModelConfig 读取，各配置实例的具体类型由 "$type" 还原。
        /// </summary>
        public static T FromJson<T>(string json) where T : ModelConfigBase
        {
            // An abstract T cannot be created, so ModelConfig is used when the JSON root carries
            // no "$type".
            Type type = typeof(T).IsAbstract ? typeof(ModelConfig) : typeof(T);
            return (T)JsonConvert.DeserializeObject(json, type, Settings);
        }

        /// <summary>
        /// 获取文本向量化器
        /// </summary>
        public abstract Task<ITextVectorizer> GetTextVectorizerAsync();

        /// <summary>
        /// 获取文本分块器
        /// </summary>
        public abstract ITextTokenSplitter GetTextTokenSplitter();

        /// <summary>
        /// 释放此配置创建的推理资源
        /// </summary>
        public abstract void FreeAll();

        /// <summary>
        /// "$type" 只接受本程序集的类型
        /// </summary>
        private class OwnTypesBinder : DefaultSerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Only the simple assembly name is compared. A "$type" naming any other assembly
                // fails with JsonSerializationException before the type is resolved.
                if (assemblyName != typeof(ModelConfigBase).Assembly.GetName().Name)
                {
                    throw new JsonSerializationException($"type not allowed: {typeName}, {assemblyName}");
                }
                return base.BindToType(assemblyName, typeName);
            }
        }
    }
}
