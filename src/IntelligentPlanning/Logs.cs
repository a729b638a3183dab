using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace IntelligentPlanning
{
    public static class ErrorLog
    {
        // 错误日志
        public static void Write(string pText, string pTitle)
        {
            WebLog.WebLogAgent.Write("ErrorLog.txt", pTitle + pText);
        }
    }

    public static class TestSkip
    {
        // 追踪日志
        public static void Trace(string expect, string plan, string action, string detail)
        {
            WebLog.WebLogAgent.Write("TraceLog.txt", $"{expect} [{plan}] {action}: {detail}");
        }
    }

    // 连线通知：记录历史，必要时弹窗提示
    public static class ConnNotify
    {
        public static readonly List<(DateTime Time, string Title, string Message)> Entries = new List<(DateTime, string, string)>();

        public static void History(string title, string msg)
        {
            lock (Entries) Entries.Add((DateTime.Now, title, msg));
            WebLog.WebLogAgent.Info($"[{title}] {msg}");
        }

        // 不阻塞调用方
        public static void Popup(string title, string msg)
        {
            new Thread(() => MessageBox.Show(msg, title)) { IsBackground = true }.Start();
        }
    }
}
