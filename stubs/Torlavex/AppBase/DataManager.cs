// Stand-in for the vendor framework's data services: the data folder and a small key/value store
// kept as JSON in <DataDir>/LocalStore.json.
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Torlavex.AppBase
{
    public class DataManager
    {
        public DataManager()
        {
            LocalStore = new LocalStore(this);
        }

        public string DataDir { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DeepSeekDeploy");

        public LocalStore LocalStore { get; }
    }

    public class LocalStore
    {
        private readonly DataManager _owner;
        private readonly object _lock = new object();

        internal LocalStore(DataManager owner)
        {
            _owner = owner;
        }

        private string FilePath => Path.Combine(_owner.DataDir, "LocalStore.json");

        private JObject Load()
        {
            return File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject();
        }

        public bool TryGet<T>(string key, out T value)
        {
            lock (_lock)
            {
                value = default;
                var token = Load()[key];
                if (token == null)
                {
                    return false;
                }
                value = token.ToObject<T>();
                return true;
            }
        }

        public void Set<T>(string key, T value)
        {
            lock (_lock)
            {
                var data = Load();
                data[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                Directory.CreateDirectory(_owner.DataDir);
                File.WriteAllText(FilePath, data.ToString());
            }
        }
    }

    public static class StoreEx
    {
        public static bool TryGet<T>(LocalStore store, string key, out T value)
        {
            return store.TryGet(key, out value);
        }
    }
}
