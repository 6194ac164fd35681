// Stand-in for the vendor framework's JSON helper (Newtonsoft.Json, default settings).
using Newtonsoft.Json;

namespace Torlavex.Json
{
    public static class JsonEx
    {
        public static string ToJson(this object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }
}
