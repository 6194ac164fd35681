/*
 * Shared cache of HttpClient instances keyed by name, so repeated requests reuse a client instead
 * of creating one per call. Entries not requested for ten minutes are disposed by the base cache's
 * timer.
 */
using System;
using System.Net.Http;

namespace Torlavex.AIHelper.Utils
{
    /// <summary>
    /// HTTP客户端连接池类。
    /// </summary>
    internal class HttpClientPool : ObjectCacheBase<HttpClient>
    {
        /// <summary>
        /// One pool per process, created on first access.
        /// </summary>
        private static readonly Lazy<HttpClientPool> s_r_instance = 
            new Lazy<HttpClientPool>(() => { return new HttpClientPool(); });

        /// <summary>
        /// 获取HTTP客户端池的静态实例对象。
        /// </summary>
        public static HttpClientPool Instance => s_r_instance.Value;

        /// <summary>
        /// 创建一个新的HTTP客户端连接池类的实例。
        /// </summary>
        public HttpClientPool()
        {
            // The base constructor has already started a timer with the default expiry; setting
            // the property restarts it with a 602-second interval.
            ExpirationTime = TimeSpan.FromSeconds(60*10);
        }

        protected override HttpClient CreateNewInstance()
        {
            // A new client with default settings, made only when the key is not cached.
            return new HttpClient();
        }
    }
}
