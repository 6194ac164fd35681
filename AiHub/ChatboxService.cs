using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace AiHub;

/// <summary>
/// 聊天客户端服务：启动、关闭放在Dir中的聊天客户端
/// </summary>
public class ChatboxService
{
    private readonly object r_lock = new();
    /// <summary>
    /// Only processes with this name whose executable sits in Dir are treated as ours.
    /// </summary>
    private readonly string r_processName = "deepseek-chatbox";
    private Process _process;

    /// <summary>
    /// 聊天客户端目录
    /// </summary>
    public string Dir { get; set; } = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "chatclient");

    private string ExePath => Path.Combine(Dir, r_processName + ".exe");

    /// <summary>
    /// 聊天客户端是否已安装
    /// </summary>
    public bool IsExists => File.Exists(ExePath);

    /// <summary>
    /// 聊天客户端是否正在运行
    /// </summary>
    public bool IsRunning => GetProcesses().Length > 0;

    private Process[] GetProcesses()
    {
        var dir = Path.GetFullPath(Dir).TrimEnd(Path.DirectorySeparatorChar);
        return Process.GetProcessesByName(r_processName).Where(p =>
        {
            try
            {
                return !p.HasExited && string.Equals(Path.GetDirectoryName(p.MainModule.FileName), dir, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                // Processes of other users or already gone.
                return false;
            }
        }).ToArray();
    }

    /// <summary>
    /// 启动聊天客户端（已在运行则不再启动）
    /// </summary>
    public void Start()
    {
        lock (r_lock)
        {
            if (IsRunning)
            {
                return;
            }
            if (File.Exists(ExePath) == false)
            {
                throw new FileNotFoundException(ExePath);
            }
            // Started like the ollama service: no shell, no console window, input held open.
            _process = Process.Start(new ProcessStartInfo
            {
                FileName = ExePath,
                WorkingDirectory = Dir,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
            });
        }
    }

    /// <summary>
    /// 关闭聊天客户端（包括它的所有进程）
    /// </summary>
    public void Stop()
    {
        lock (r_lock)
        {
            _process = null;
            foreach (var p in GetProcesses())
            {
                try
                {
                    p.Kill();
                    p.WaitForExit(5000);
                }
                catch
                {

                }
            }
        }
    }
}
