using System;
using System.Diagnostics;
using System.IO;
using Torlavex.AIHelper.Impls.Spark;
using Torlavex.AIHelper.Impls.Yiyan;
using Xunit;

namespace DeepSeekDeploy.Tests.AIHelper
{
    /// <summary>
    /// Runs a server stand-in from stubs/ (copied to &lt;name&gt;/ next to the test exe) on a free
    /// loopback port: "&lt;name&gt; host:port args...".
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        private readonly Process _process;

        public string Host { get; }

        public string BaseUrl => "http://" + Host;

        public StandInServer(string name, params string[] args)
        {
            var port = OllamaStandIn.FreePort();
            Host = "127.0.0.1:" + port;
            // The stub folders sit beside OllamaStandIn.Dir. Each holds an executable named like
            // its folder, tried with .exe first.
            var exe = Path.Combine(Path.GetDirectoryName(OllamaStandIn.Dir), name, name);
            // Arguments are joined with plain spaces and no quoting, so none may contain a space.
            var info = new ProcessStartInfo(File.Exists(exe + ".exe") ? exe + ".exe" : exe, Host + " " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardError = true,
            };
            _process = Process.Start(info);
            if (OllamaStandIn.WaitUntilListening(_process, 10000))
            {
                return;
            }
            Dispose();
            throw new TimeoutException($"the {name} stand-in did not start on {Host}");
        }

        public void Dispose()
        {
            // Errors are swallowed so Dispose also works on a process that already exited.
            try { _process.Kill(); _process.WaitForExit(5000); } catch { }
        }
    }

    /// <summary>
    /// The stand-ins the AIHelper tests share, started once: Ollama, Spark and Yiyan, with the
    /// client settings that point at them.
    /// </summary>
    public sealed class AIHelperServers : IDisposable
    {
        public OllamaStandIn Ollama { get; }

        public StandInServer Spark { get; }

        public StandInServer Yiyan { get; }

        public AIHelperServers()
        {
            try
            {
                Ollama = new OllamaStandIn();
                Spark = new StandInServer("spark", "app-id", "api-key", "api-secret");
                Yiyan = new StandInServer("yiyan", "api-key", "secret-key");
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public string OpenAiUrl => Ollama.BaseUrl + "/v1/chat/completions";

        public SparkChatClientConfig SparkConfig() => new SparkChatClientConfig
        {
            Url = Spark.BaseUrl + "/v3.1/chat", Domain = "generalv3", AppId = "app-id", ApiKey = "api-key", ApiSecret = "api-secret",
        };

        /// <summary>
        /// The key is a parameter so tests can pass one that the token endpoint refuses with 401.
        /// </summary>
        public YiyanChatClientConfig YiyanConfig(string apiKey) => new YiyanChatClientConfig
        {
            TokenUrl = Yiyan.BaseUrl + "/oauth/2.0/token",
            Url = Yiyan.BaseUrl + "/rpc/2.0/ai_custom/v1/wenxinworkshop/chat",
            Model = "completions",
            ApiKey = apiKey,
            SecretKey = "secret-key",
        };

        public void Dispose()
        {
            Ollama?.Dispose();
            Spark?.Dispose();
            Yiyan?.Dispose();
        }
    }

    [CollectionDefinition(nameof(AIHelperServers))]
    public class AIHelperServersCollection : ICollectionFixture<AIHelperServers>
    {
    }
}
