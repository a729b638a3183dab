using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace IntelligentPlanning.Utility
{
    // 平台推送：登录后连到线路的 /ws，后台读取文本消息并记入日志
    public static class WebSocketHelper
    {
        private static ClientWebSocket _socket;
        private static readonly object _lock = new object();

        public static void Start(string line, bool restart = false)
        {
            lock (_lock)
            {
                if (IsConnected() && !restart) return;
                _socket?.Abort();
                var socket = new ClientWebSocket();
                if (!string.IsNullOrEmpty(HttpHelper.BetsTokenKey) && !string.IsNullOrEmpty(HttpHelper.BetsTokenValue))
                    socket.Options.SetRequestHeader(HttpHelper.BetsTokenKey, HttpHelper.BetsTokenValue);
                var uri = new Uri(line.Replace("https://", "wss://").Replace("http://", "ws://") + "/ws");
                try
                {
                    socket.ConnectAsync(uri, CancellationToken.None).Wait(10000);
                }
                catch (Exception ex)
                {
                    WebLog.WebLogAgent.Warn("[WS] 连接失败: " + ex.InnerException?.Message);
                    return;
                }
                _socket = socket;
                Task.Run(() => Receive(socket));
            }
        }

        public static bool IsConnected()
        {
            return _socket != null && _socket.State == WebSocketState.Open;
        }

        private static async Task Receive(ClientWebSocket socket)
        {
            var buffer = new byte[8192];
            var text = new System.IO.MemoryStream();
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close) break;
                    text.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage) continue;
                    WebLog.WebLogAgent.Info("[WS] " + Encoding.UTF8.GetString(text.ToArray()));
                    text.SetLength(0);
                }
            }
            catch (Exception ex)
            {
                WebLog.WebLogAgent.Warn("[WS] 连接中断: " + ex.Message);
            }
        }
    }
}
