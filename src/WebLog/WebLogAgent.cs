using System;
using System.IO;
using System.Text;

namespace WebLog
{
    // 程序日志；所有日志都经 Write 追加到程序目录下的文本文件
    public static class WebLogAgent
    {
        private static readonly object _lock = new object();

        public static void Info(string msg) => Write("WebLog.txt", "[Info] " + msg);

        public static void Warn(string msg) => Write("WebLog.txt", "[Warn] " + msg);

        public static void Error(string msg) => Write("WebLog.txt", "[Error] " + msg);

        // 共用写入器：追加一行带时间戳的记录
        public static void Write(string file, string line)
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
            lock (_lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.AppendAllText(path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {line}{Environment.NewLine}", Encoding.UTF8);
            }
        }
    }
}
