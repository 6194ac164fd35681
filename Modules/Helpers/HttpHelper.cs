using System;
using System.Net.Http;

namespace Modules.Helpers
{
    public static class HttpHelper
    {
        /// <summary>
        /// One HttpClient for the whole process, created on first use.
        /// </summary>
        public static HttpClient Client => s_client.Value;

        private static readonly Lazy<HttpClient> s_client = new Lazy<HttpClient>(() => new HttpClient());
    }
}
