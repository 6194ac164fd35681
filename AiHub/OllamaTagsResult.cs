/*
 * JSON shapes for Ollama's GET api/tags reply: a models array whose entries carry name, model,
 * size in bytes, and format and family details.
 */
using System;
using Newtonsoft.Json;

namespace AiHub;


/// <summary>
/// GET api/tags
/// </summary>
public class OllamaTagsResult
{
    [JsonProperty("models")]
    public OllamaTagsModelItem[] Models { get; set; }

}

public class OllamaTagsModelItem
{
    /// <summary>
    /// llama3.2:latest
    /// </summary>
    [JsonProperty("name")]
    public string Name { get; set; }

    /// <summary>
    /// llama3.2:latest
    /// </summary>
    [JsonProperty("model")]
    public string Model { get; set; }

    /// <summary>
    /// Drops a trailing ":latest" ignoring case, so "llama3.2:latest" becomes "llama3.2" while
    /// "llama3.2:1b" is unchanged. Null or blank names are returned as they are.
    /// </summary>
    public string GetModelName()
    {
        if (string.IsNullOrWhiteSpace(this.Name))
        {
            return this.Name;
        }
        if (this.Name.EndsWith(":latest", StringComparison.OrdinalIgnoreCase))
        {
            return this.Name.Substring(0, this.Name.Length - ":latest".Length);
        }
        return this.Name;
    }

    /// <summary>
    /// 模型大小
    /// 2019072829（单位：bytes）
    /// </summary>
    [JsonProperty("size")]
    public long Size { get; set; }

    [JsonProperty("details")]
    public OllamaTagsDetailsItem details { get; set; }
}

public class OllamaTagsDetailsItem
{
    /// <summary>
    /// gguf
    /// </summary>
    [JsonProperty("format")]
    public string format { get; set; }

    /// <summary>
    /// llama
    /// </summary>
    [JsonProperty("family")]
    public string family { get; set; }
}
