using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using AiHub;
using Xunit;

namespace DeepSeekDeploy.Tests.AiHub
{
    public class ChatboxServiceTests
    {
        [Fact]
        public void ChatClientStartsOnceAndStops()
        {
            // A new folder per run means the process check below matches only this run's copy.
            var dir = Path.Combine(Path.GetTempPath(), "aihub-chatbox-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var service = new ChatboxService { Dir = dir };
            try
            {
                Assert.False(service.IsExists);
                Assert.Throws<FileNotFoundException>(() => service.Start());

                // Stand-in chat client: cat waits on the input the service holds open.
                File.Copy("/bin/cat", Path.Combine(dir, "deepseek-chatbox.exe"));
                Assert.True(service.IsExists);
                Assert.False(service.IsRunning);
                service.Start();
                // The second Start must not launch another process, or the single-process check
                // fails.
                service.Start();
                Assert.True(service.IsRunning);
                // Filtering by folder keeps same-named processes started from elsewhere out of the
                // count.
                Assert.Single(Process.GetProcessesByName("deepseek-chatbox"), p => Path.GetDirectoryName(p.MainModule.FileName) == dir);

                service.Stop();
                Assert.False(service.IsRunning);
            }
            finally
            {
                // Stop runs again here so a failed assertion leaves no process behind, and it must
                // do nothing when already stopped.
                service.Stop();
                try { Directory.Delete(dir, true); } catch { }
            }
        }
    }
}
