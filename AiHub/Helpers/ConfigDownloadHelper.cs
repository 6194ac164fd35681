using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System;

namespace AiHub.Helpers;

internal static class ConfigDownloadHelper
{
    /// <summary>
    /// Up to retryCount attempts with a 1-second pause between them. A retryCount of zero or less
    /// throws at once; the last error is kept as the inner exception.
    /// </summary>
    public static async Task<T> DownloadAsync<T>(string url, int retryCount = 3)
    {
        Exception lastError = null;
        for (int i = 0; i < retryCount; ++i)
        {
            try
            {
                var downloadUrl = await GetDownloadUrl(url);
                var json = await AiHubFactory.HttpClient.GetStringAsync(downloadUrl);
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception ex)
            {
                lastError = ex;
                if (i < retryCount - 1)
                {
                    await Task.Delay(1000);
                }
            }
        }
        throw new Exception("Configuration file download failed", lastError);
    }

    private static async Task<string> GetDownloadUrl(string url)
    {
        // The form "url --DownloadUrl=json.path" fetches url first and takes the real link from
        // that JSON path. A second argument shorter than the prefix throws.
        var args = url.Split(' ');
        if (args.Length == 1)
        {
            return url;
        }

        var dUrl = args[0];
        var paramName = args[1].Substring("--DownloadUrl=".Length);
        var json = await AiHubFactory.HttpClient.GetStringAsync(dUrl);
        var jo = JObject.Parse(json);
        // A missing token gives null, and the following GetStringAsync then fails and counts as a
        // retry.
        return jo.SelectToken(paramName)?.Value<string>();
    }
}
