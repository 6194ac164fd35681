/*
 * Describes one download source as a list of named items, each holding a URL, an optional SHA-256
 * hash and a URL type. GetDownloadUrl turns an item name into a usable link. A plain item returns
 * its stored Url. For a TencentOss item, the Url is sent as a file path to a lookup endpoint, and
 * the JSON reply supplies the real link, which is cached per instance for 30 seconds. The
 * fixed-name getters for model, modelfile, ollama and deepseek-chatclient route through
 * GetDownloadUrl or GetDownloadFileSha256. DownloadSourceUrlItem is the per-file entry, and its
 * UrlType is read and written in JSON as the enum name.
 */
using DeepSeekDeploy.Config;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AiHub;


public class DownloadSourceInfo
{
    public string Name { get; set; }
    public string Description { get; set; }

    public string DownloadType { get; set; }
    public DownloadSourceUrlItem[] Items { get; set; }

    /// <summary>
    /// Returns a new instance with cloned items and a fresh, empty URL cache, so cached links are
    /// not shared between copies. It throws if Items is null.
    /// </summary>
    public DownloadSourceInfo Clone()
    {
        return new DownloadSourceInfo
        {
            Name = this.Name,
            Description = this.Description,
            Items = Items.Select(p => p.Clone()).ToArray(),
        };
    }

    /// <summary>
    /// Cache keyed by "&lt;url type&gt;_&lt;item name&gt;", for example "TencentOss_model". Only
    /// non-blank links returned by the lookup are stored.
    /// </summary>
    private readonly Dictionary<string, UrlCacheItem> r_urlCaches = new();
    private class UrlCacheItem
    {
        public string Url { get; set; }
        /// <summary>
        /// An entry counts as stale once more than 30 seconds have passed since it was built. Stale
        /// entries are never removed; they are only overwritten by the next successful lookup.
        /// </summary>
        public bool IsExpired => (DateTime.Now - CreateTime).TotalSeconds > 30;
        public DateTime CreateTime { get; } = DateTime.Now;
    }

    /// <summary>
    /// 获取下载url
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public string GetDownloadUrl(string name)
    {
        // Uses the first item whose Name matches exactly, case-sensitive. When none matches, item
        // is null, the type check below is false, and the else branch returns null as well.
        var item = Items.FirstOrDefault(p => p.Name == name);
        if (item?.UrlType == DownloadSourceUrlType.TencentOss)
        {
            var cacheKey = $"{DownloadSourceUrlType.TencentOss}_{name}";
            if (r_urlCaches.TryGetValue(cacheKey, out var cacheItem) == true
                && cacheItem.IsExpired == false)
            {
                return cacheItem.Url;
            }
            // The request is the endpoint from the DEEPSEEKDEPLOY_DOWNLOADS_URL environment
            // variable, or the built-in default, followed by filePath (the item's Url) and
            // packageName. Both parameters are joined with '&', so the endpoint is expected to
            // carry a query string already.
            var url = (Environment.GetEnvironmentVariable("DEEPSEEKDEPLOY_DOWNLOADS_URL") ?? "https://downloads.example/pull/record/getTencentDownloadInfo?bucketName=YOUR_BUCKET_NAME") + "&filePath=" + item.Url + "&packageName=" + AppStore.PackageName;
            // Blocks the calling thread until the HTTP reply arrives. A network or status error
            // propagates to the caller, and nothing is cached.
            var json = AiHubFactory.HttpClient.GetStringAsync(url).GetAwaiter().GetResult();
            Torlavex.Common.TorlavexDev.Logger.Debug(json, nameof(GetDownloadUrl));
            // Reads data.url from the reply. A missing token gives null, and text that is not
            // valid JSON throws.
            var ret_url = JObject.Parse(json).SelectToken("data.url")?.Value<string>();
            // A blank or missing link is still returned but is not cached, so the next call
            // queries the service again.
            if (string.IsNullOrWhiteSpace(ret_url) == false)
            {
                r_urlCaches[cacheKey] = new()
                {
                    Url = ret_url
                };
            }
            return ret_url;
        }
        else
        {
            return Items.FirstOrDefault(p => p.Name == name)?.Url;
        }
    }

    /// <summary>
    /// 获取文件的sha256值
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public string GetDownloadFileSha256(string name)
    {
        // Returns null when no item has this exact name or when the matching item carries no hash.
        return Items.FirstOrDefault(p => p.Name == name)?.Sha256;
    }

    /// <summary>
    /// 获取Modelfile的url
    /// </summary>
    /// <returns></returns>
    public string GetModelfileUrl()
    {
        return GetDownloadUrl("modelfile");
    }

    /// <summary>
    /// 获取模型的url
    /// </summary>
    /// <returns></returns>
    public string GetModelUrl()
    {
        return GetDownloadUrl("model");
    }

    /// <summary>
    /// 获取模型的sha256值
    /// </summary>
    /// <returns></returns>
    public string GetModelSha256()
    {
        return GetDownloadFileSha256("model");
    }

    /// <summary>
    /// 获取ollama的url
    /// </summary>
    /// <returns></returns>
    public string GetOllamaUrl()
    {
        return GetDownloadUrl("ollama");
    }

    /// <summary>
    /// 获取聊天客户端的url
    /// </summary>
    /// <returns></returns>
    public string GetDeepseekChatClientUrl()
    {
        return GetDownloadUrl("deepseek-chatclient");
    }
}

public class DownloadSourceUrlItem
{
    /// <summary>
    /// modefile：模型设置文件
    /// model：模型下载url
    /// ollama：ollama服务端文件
    /// deepseek-chatclient：聊天客户端 
    /// </summary>
    public string Name { get; set; }

    #region UrlType = Common
    /// <summary>
    /// 下载地址
    /// </summary>
    public string Url { get; set; }

    /// <summary>
    /// 文件的SHA256值（用于验签，目前仅模型的model文件需要此参数）
    /// </summary>
    public string Sha256 { get; set; }
    #endregion


    #region UrlType = TencentOss
    /// <summary>
    /// 下载类型
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public DownloadSourceUrlType UrlType { get; set; }
    #endregion

    /// <summary>
    /// Builds a new item from this one's name, hash, URL and URL type.
    /// </summary>
    public DownloadSourceUrlItem Clone()
    {
        return new DownloadSourceUrlItem
        {
            Name = this.Name,
            Sha256 = this.Sha256,
            Url = this.Url,
            UrlType = this.UrlType
        };
    }
}
