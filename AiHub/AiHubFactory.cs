using System;
using System.Net;
using System.Net.Http;

namespace AiHub;

public static class AiHubFactory
{
    static AiHubFactory()
    {
        // .NET Framework allows 2 connections per host by default, which would queue the parts of
        // one download behind each other.
        ServicePointManager.DefaultConnectionLimit = Math.Max(ServicePointManager.DefaultConnectionLimit, 16);
    }

    /// <summary>
    /// 共享的HttpClient
    /// </summary>
    public static HttpClient HttpClient { get; } = new HttpClient();

    /// <summary>
    /// 默认的文件下载器（分片、断点续传）
    /// </summary>
    public static FileDownloader DefaultFileDownloader { get; } = new FileDownloader(HttpClient);

    public static IModelManager CreateModelManager()
    {
        return new ModelManager();
    }
}
