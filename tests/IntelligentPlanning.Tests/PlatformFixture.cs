/*
 * Starts one platform process per distinct options string on a free loopback port, caches its base
 * address, and kills every started process on disposal. Start launches dotnet with fixed users
 * plus the options, then polls a games endpoint until it answers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace IntelligentPlanning.Tests
{
    // 按需启动已构建的平台替身，每种参数一个进程，监听 127.0.0.1 的空闲端口
    public class PlatformFixture : IDisposable
    {
        /// <summary>
        /// Options string to base address, so repeated calls with the same options reuse one
        /// process.
        /// </summary>
        private readonly Dictionary<string, string> _lines = new Dictionary<string, string>();
        private readonly List<Process> _processes = new List<Process>();

        public string Start(string options)
        {
            if (_lines.TryGetValue(options, out var known)) return known;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 lets the OS pick a free port; stopping the listener releases it for the child
            // to bind.
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var bin = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'));   // tests/.../bin/<配置>/net48
            // Five parents up from the net48 directory is the repository root; the configuration
            // name is reused for the platform build path.
            var dll = Path.Combine(bin.Parent.Parent.Parent.Parent.Parent.FullName, "stubs", "V6Platform", "bin", bin.Parent.Name, "net10.0", "V6Platform.dll");
            var line = $"http://127.0.0.1:{port}";
            _processes.Add(Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {line} --user demo:secret:100000 --user saver:secret:750 --user cli:secret:500 --Logging:LogLevel:Default=Warning {options}") { UseShellExecute = false }));
            // At most 300 tries 100 ms apart; if nothing answers, the address is still returned.
            for (var i = 0; i < 300; i++)
            {
                try
                {
                    // Refused connections and HTTP error statuses both throw WebException and
                    // cause a retry.
                    using (new WebClient().OpenRead(line + "/api/games/new_lott")) break;
                }
                catch (WebException)
                {
                    Thread.Sleep(100);
                }
            }
            return _lines[options] = line;
        }

        public void Dispose()
        {
            foreach (var process in _processes) process.Kill();
        }
    }
}
