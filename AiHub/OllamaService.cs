/*
 * Manages a local Ollama server run from OllamaDir and calls its HTTP API at
 * StartConfig.OLLAMA_HOST. StartService kills any server already running from that folder, then
 * launches ollama.exe serve with StartConfig's properties and OLLAMA_MODELS as environment
 * variables. It forwards the console output through MessageNotify and blocks while polling
 * api/tags once a second until the server answers or 30 seconds pass. A process counts as this
 * service's only when its executable sits in OllamaDir; GetOllamaProcess, IsRunning and
 * StopServiceUnlock all use that test. Starting and stopping share r_serviceLock.
 */
using AiHub.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace AiHub;

/// <summary>
/// ollama服务
/// </summary>
public class OllamaService
{
    /// <summary>
    /// Serializes StartService and StopService, so a stop cannot interleave with a start that is
    /// still waiting for the server.
    /// </summary>
    private readonly object r_serviceLock = new();
    /// <summary>
    /// Process name without extension. It is used both for ExePath and for finding running servers
    /// by name.
    /// </summary>
    private string _ollamaProcessName = "ollama";
    /// <summary>
    /// Cached handle to the server. It is cleared on exit, on stop, or when found exited, and
    /// refilled by GetOllamaProcess's scan.
    /// </summary>
    private Process _ollamaProcess;
    /// <summary>
    /// Raised for each server output line and for startup success. OnMessageNotify swallows any
    /// exception a handler throws.
    /// </summary>
    public event EventHandler<MessageNotifyEventArgs> MessageNotify;

    /// <summary>
    /// 编码器
    /// </summary>
    public Encoding Encoding { get; set; } = Encoding.UTF8;

    /// <summary>
    /// ollama服务的启动配置
    /// </summary>
    public OllamaServiceStartConfig StartConfig { get; } = new();

    /// <summary>
    /// ollama服务的可执行文件路径
    /// </summary>
    private string ExePath => Path.Combine(OllamaDir, this._ollamaProcessName + ".exe");

    /// <summary>
    /// ollama服务的数据放置目录
    /// </summary>
    public string OllamaDir { get; set; } = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "ollama");

    /// <summary>
    /// 模型目录
    /// </summary>
    public string ModelsDir { get; set; } = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "models");

    /// <summary>
    /// ollama服务的大小
    /// </summary>
    public long Size { get; set; } = 3600000000;

    /// <summary>
    /// ollama服务是否正在运行
    /// </summary>
    public bool IsRunning => GetOllamaProcess() != null;

    /// <summary>
    /// ollama是否已安装
    /// </summary>
    public bool IsExists
    {
        get
        {
            try
            {
                if (File.Exists(ExePath) == false)
                {
                    return false;
                }

                // Counts as installed only when the exe exists and FileHelper.GetDirectorySize
                // reports at least Size bytes (3600000000 by default) for OllamaDir. Any exception
                // also gives false.
                var dirSize = FileHelper.GetDirectorySize(OllamaDir);
                if (dirSize < Size)
                {
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>
    /// A cached process that has exited is dropped, whether or not an Exited handler watches it.
    /// </summary>
    private Process GetOllamaProcess()
    {
        // Reuses the cached process while it is alive. Otherwise it takes the first process named
        // ollama whose executable directory equals OllamaDir, ignoring case. An ollama.exe running
        // from another folder is never returned, and with no match the result is null.
        if (_ollamaProcess != null)
        {
            if (_ollamaProcess.HasExited == false)
            {
                return _ollamaProcess;
            }
            _ollamaProcess = null;
        }

        var processes = Process.GetProcessesByName(_ollamaProcessName);
        foreach (var p in processes)
        {
            // Reading MainModule can throw for processes of other users or bitness; those are
            // not ours and are skipped.
            try
            {
                var dir = Path.GetDirectoryName(p.MainModule.FileName);
                if (string.Equals(dir, OllamaDir, StringComparison.OrdinalIgnoreCase))
                {
                    this._ollamaProcess = p;
                    break;
                }
            }
            catch (Exception ex) when (ex is Win32Exception || ex is InvalidOperationException)
            {
            }
        }
        return this._ollamaProcess;
    }

    private HttpClient GetHttp()
    {
        return AiHubFactory.HttpClient;
    }

    private Uri GetApiUri(string path)
    {
        return new Uri($@"http://{this.StartConfig.OLLAMA_HOST.TrimEnd('/')}/{path.TrimStart('/')}");
    }

    private string SerializeObject(object obj)
    {
        return JsonConvert.SerializeObject(obj);
    }

    private T DeserializeObject<T>(string value)
    {
        return JsonConvert.DeserializeObject<T>(value);
    }

    /// <summary>
    /// 获取ollama版本号
    /// </summary>
    /// <returns></returns>
    public string GetOllamaVersion()
    {
        try
        {
            // Runs ollama.exe -v and returns a parsed version or an empty string. A missing file,
            // a start failure, a timeout or a non-zero exit all give an empty string. Exceptions
            // other than Win32Exception and FileNotFoundException propagate.
            var path = Path.Combine(OllamaDir, "ollama.exe");
            if (File.Exists(path) == false)
            {
                return string.Empty;
            }

            // 1. 创建进程启动信息
            var startInfo = new ProcessStartInfo
            {
                FileName = path,
                Arguments = "-v",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,    // 必须为false才能重定向
                CreateNoWindow = true       // 隐藏控制台窗口
            };

            // 2. 启动进程并获取输出
            using var ollamaProcess = new Process { StartInfo = startInfo };
            // A command that has not exited within 10 seconds is killed and gives no version.
            ollamaProcess.Start();

            // 3. 读取输出结果
            if (ollamaProcess.WaitForExit(10000) == false) // 等待进程结束
            {
                ollamaProcess.Kill();
                return string.Empty;
            }

            // A non-zero exit code yields an empty string regardless of what stderr contains.
            if (ollamaProcess.ExitCode == 0)
            {
                var version = ollamaProcess.StandardOutput.ReadToEnd().Trim();
                return ExtractVersionNumber(version);
            }
            else
            {
                var error = ollamaProcess.StandardError.ReadToEnd();
                return string.Empty;
            }
        }
        catch (Exception ex) when (ex is Win32Exception || ex is FileNotFoundException)
        {
            return string.Empty;
        }
    }

    private string ExtractVersionNumber(string versionOutput)
    {
        // The match is case-sensitive. For output containing "version", such as "ollama version is
        // 0.5.7", the first x.y.z is extracted and normalized through Version. Otherwise the whole
        // trimmed output must parse as a version. Anything else gives an empty string.
        if (versionOutput.Contains("version"))
        {
            if (Version.TryParse(GetVersionStrict(versionOutput), out var _))
            {
                return new Version(GetVersionStrict(versionOutput)).ToString();
            }
        }
        else
        {
            if (Version.TryParse(versionOutput, out var _))
            {
                return versionOutput;
            }
        }
        return string.Empty;
    }

    public static string GetVersionStrict(string input)
    {
        var match = Regex.Match(input, @"\d+\.\d+\.\d+");
        return match.Success ? match.Value : string.Empty;
    }

    /// <summary>
    /// 启动ollama服务 
    /// </summary>
    public void StartService()
    {
        lock (this.r_serviceLock)
        {
            // Any server already running from OllamaDir is killed first, so a second StartService
            // call restarts the server instead of starting a duplicate.
            this.StopServiceUnlock();

            var exePath = Path.Combine(OllamaDir, "ollama.exe");
            if (File.Exists(exePath) == false)
            {
                // Throws before anything starts, but after the old server has already been
                // stopped.
                throw new FileNotFoundException(exePath);
            }

            // UseShellExecute must be false for the stream redirects and the Environment entries
            // to take effect. The server runs with OllamaDir as its working directory.
            var psInfo = new ProcessStartInfo
            {
                FileName = exePath,
                Arguments = "serve",
                WorkingDirectory = this.OllamaDir,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            //设置这些环境变量。
            this.StartConfig.SaveToDictionary(psInfo.Environment);
            //设置模型的默认存放目录
            psInfo.Environment["OLLAMA_MODELS"] = this.ModelsDir;

            var ollamaProcess = new Process();
            ollamaProcess.StartInfo = psInfo;
            // Needed for Exited to fire, which is what clears the cached process when the server
            // ends.
            ollamaProcess.EnableRaisingEvents = true;
            ollamaProcess.OutputDataReceived += _ollamaProcess_OutputDataReceived;
            ollamaProcess.ErrorDataReceived += _ollamaProcess_ErrorDataReceived;
            ollamaProcess.Exited += _ollamaProcess_Exited;
            ollamaProcess.Start();
            // Asynchronous line reading can begin only after Start. From then on, each line
            // arrives through the DataReceived handlers.
            ollamaProcess.BeginOutputReadLine();
            ollamaProcess.BeginErrorReadLine();

            //等待服务启动成功
            Task.Run(async () =>
                {
                    try
                    {
                        // The 30-second budget counts from here, with one attempt after each
                        // one-second delay. The first successful api/tags reply reports success
                        // and the model list. If the budget runs out, the loop just ends and
                        // StartService returns normally. Wait() holds r_serviceLock for the whole
                        // poll.
                        var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
                        while (cts.IsCancellationRequested == false)
                        {
                            await Task.Delay(1000);
                            try
                            {
                                // A refused connection or bad reply throws here and is swallowed,
                                // so the loop keeps waiting.
                                var items = await this.GetTagsAsync();
                                this.OnMessageNotify("info", "Ollama service started successfully.");
                                this.OnMessageNotify("info", this.SerializeObject(items));
                                break;
                            }
                            catch
                            {

                            }
                        }
                    }
                    catch
                    {

                    }
                }).Wait();

            // The field is assigned after the wait, so IsRunning falls back to a process scan
            // during startup.
            this._ollamaProcess = ollamaProcess;
        }
    }

    /// <summary>
    /// 停止ollama服务
    /// </summary>
    public void StopService()
    {
        lock (this.r_serviceLock)
        {
            this.StopServiceUnlock();
        }
    }

    private void StopServiceUnlock()
    {
        try
        {
            // Clears the cache, then kills each process named ollama whose executable sits in
            // OllamaDir, waiting up to 5 seconds for each to exit. Servers from other folders keep
            // running, and any other failure ends the sweep silently.
            this._ollamaProcess = null;
            var processes = Process.GetProcessesByName(this._ollamaProcessName);
            foreach (var p in processes)
            {
                // A process whose module can't be read is skipped, so the rest are still killed.
                try
                {
                    var dir = Path.GetDirectoryName(p.MainModule.FileName);
                    if (string.Equals(dir, OllamaDir, StringComparison.OrdinalIgnoreCase))
                    {
                        p.Kill();
                        p.WaitForExit(5000);
                    }
                }
                catch (Exception ex) when (ex is Win32Exception || ex is InvalidOperationException)
                {
                }
            }
        }
        catch
        {

        }
    }

    private void OnMessageNotify(string messageType, string message)
    {
        try
        {
            // Handler exceptions are swallowed so a throwing subscriber cannot break output
            // reading or the startup poll.
            this.MessageNotify?.Invoke(this, new MessageNotifyEventArgs(messageType, message));
        }
        catch
        {

        }
    }

    private void _ollamaProcess_ErrorDataReceived(object sender, DataReceivedEventArgs e)
    {
        // Both streams are reported as "info". Data is null when a stream closes, so subscribers
        // can receive a null message.
        this.OnMessageNotify("info", e.Data);
    }

    private void _ollamaProcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
    {
        this.OnMessageNotify("info", e.Data);
    }

    private void _ollamaProcess_Exited(object sender, EventArgs e)
    {
        // Only clears the cache, so the next IsRunning call falls back to a process scan.
        this._ollamaProcess = null;
    }

    /// <summary>
    /// 创建模型（单服务最多只能支持同时运行一个模型）
    /// </summary>
    /// <param name="params"></param>
    /// <returns></returns>
    public IEnumerable<OllamaStreamResult> Create(OllamaCreateParams @params)
    {
        // An iterator method, so the request is sent only when enumeration starts. The response
        // stays open until enumeration ends or the enumerator is disposed.
        var http = GetHttp();
        var json = this.SerializeObject(@params);
        using var reqMsg = new HttpRequestMessage(HttpMethod.Post, GetApiUri("api/create"));
        using var reqContent = new StringContent(json, this.Encoding, "application/json");
        reqMsg.Content = reqContent;
        // ResponseHeadersRead lets lines be read as the server streams them instead of after the
        // whole body arrives. The status code is not inspected, so any reply body reaches the
        // reader below.
        using var resMsg = http.SendAsync(reqMsg, HttpCompletionOption.ResponseHeadersRead).GetAwaiter().GetResult();
        using var resStream = resMsg.Content.ReadAsStreamAsync().GetAwaiter().GetResult();
        using var reader = new StreamReader(resStream);
        while (true)
        {
            var line = reader.ReadLine();
            if (line == null)
            {
                break;
            }
            // Blank lines are skipped. Every other line must be one complete JSON object, for
            // example {"status":"success"}, or deserialization throws partway through enumeration.
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }
            yield return this.DeserializeObject<OllamaStreamResult>(line);
        }
    }

    /// <summary>
    /// 查看服务端有哪些模型
    /// </summary>
    /// <returns></returns>
    public async Task<OllamaTagsModelItem[]> GetTagsAsync()
    {
        var http = GetHttp();
        var json = await http.GetStringAsync(GetApiUri("api/tags"));
        var ret = this.DeserializeObject<OllamaTagsResult>(json);
        // A reply without a models array gives an empty array instead of null. Connection failures
        // throw, which the startup poll relies on to keep waiting.
        return ret.Models ?? Array.Empty<OllamaTagsModelItem>();
    }
}
