using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

namespace DeepSeekDeploy.Tests
{
    /// <summary>
    /// Runs stubs/ollama (copied to ollama/ next to the test exe) on a free loopback port.
    /// </summary>
    public sealed class OllamaStandIn : IDisposable
    {
        public static string Dir => Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "ollama");

        private readonly Process _process;

        public string Host { get; }

        public string BaseUrl => "http://" + Host;

        public string ModelsDir { get; }

        public OllamaStandIn(int port = 0)
        {
            // Port 0 means a free port is picked now.
            Host = "127.0.0.1:" + (port == 0 ? FreePort() : port);
            // Each instance gets its own models folder, deleted again on Dispose.
            ModelsDir = Path.Combine(Path.GetTempPath(), "ollama-models-" + Guid.NewGuid().ToString("N"));
            // Standard error is redirected because readiness is read from it.
            var info = new ProcessStartInfo(Path.Combine(Dir, "ollama.exe"), "serve") { UseShellExecute = false, RedirectStandardError = true };
            info.EnvironmentVariables["OLLAMA_HOST"] = Host;
            info.EnvironmentVariables["OLLAMA_MODELS"] = ModelsDir;
            _process = Process.Start(info);
            if (!WaitUntilListening(_process, 30000))
            {
                throw new TimeoutException("the Ollama stand-in did not start on " + Host);
            }
        }

        /// <summary>
        /// Waits for a stand-in's "Listening" line instead of connecting to it: a connection made
        /// while .NET's managed HttpListener starts can crash the stand-in.
        /// </summary>
        internal static bool WaitUntilListening(Process process, int milliseconds)
        {
            var listening = new ManualResetEventSlim();
            // Null Data means standard error closed, so the process ended. Setting the event ends
            // the wait at once, and the HasExited check then returns false. The handler is
            // attached before BeginErrorReadLine so the first line cannot be missed.
            process.ErrorDataReceived += (s, e) => { if (e.Data == null || e.Data.StartsWith("Listening")) listening.Set(); };
            process.BeginErrorReadLine();
            return listening.Wait(milliseconds) && !process.HasExited;
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose. The listener is stopped at once so the server can
            // bind that port.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose()
        {
            // Errors are swallowed because the process may already have exited and the folder may
            // never have been created.
            try { _process.Kill(); _process.WaitForExit(5000); } catch { }
            try { Directory.Delete(ModelsDir, true); } catch { }
        }
    }
}
