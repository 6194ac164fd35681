using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace AiHub;
/// <summary>
/// ollama服务启动配置
/// </summary>
/// <remarks>说明请看：https://github.com/ollama/ollama/blob/main/docs/faq.md</remarks>
public class OllamaServiceStartConfig
{
    /// <summary>
    /// 服务监听的IP:端口
    /// 默认：127.0.0.1:11434
    /// </summary>
    public string OLLAMA_HOST { get; set; } = "127.0.0.1:11434";

    /// <summary>
    /// 模型在内存中的驻留时间。（负值将把模型保留在内存中）
    /// 默认：24h
    /// </summary>
    public string OLLAMA_KEEP_ALIVE { get; set; } = "24h";
    /// <summary>
    /// 每个模型的最大排队请求数
    /// 默认：512
    /// </summary>
    public int OLLAMA_MAX_QUEUE { get; set; } = 512;
    /// <summary>
    /// 处理并发请求数量
    /// 默认：2
    /// </summary>
    public int OLLAMA_NUM_PARALLEL { get; set; } = 2;
    /// <summary>
    /// 可以加载到内存中的最大模型数量
    /// 默认：1
    /// </summary>
    public int OLLAMA_MAX_LOADED_MODELS { get; set; } = 1;
    /// <summary>
    /// 启用Flash Attention
    /// 0：禁用；1：启用
    /// 默认：0
    /// </summary>
    public int OLLAMA_FLASH_ATTENTION { get; set; } = 0;
    /// <summary>
    /// 启用KV 内存压缩
    /// 默认：q4_0
    /// </summary>
    public string OLLAMA_KV_CACHE_TYPE { get; set; } = "q4_0";


    /// <summary>
    /// 保存到
    /// </summary>
    /// <param name="path"></param>
    public void Save(string path)
    {
        // Every public property becomes a "NAME=value" line, so adding a property changes the
        // file.
        var list = this.GetType().GetProperties();
        var strEnu = list.Select(p => $"{p.Name}={p.GetValue(this) ?? string.Empty}");
        var str = string.Join(Environment.NewLine, strEnu);
        File.WriteAllText(path, str);
    }

    /// <summary>
    /// Property names are used as environment variable names, so they must match Ollama's variables
    /// exactly. Null becomes an empty string.
    /// </summary>
    public void SaveToDictionary(IDictionary<string, string> dic)
    {
        PropertyInfo[] properties = GetType().GetProperties();

        foreach (PropertyInfo prop in properties)
        {
            dic[prop.Name] = prop.GetValue(this)?.ToString() ?? string.Empty;
        }
    }
}
