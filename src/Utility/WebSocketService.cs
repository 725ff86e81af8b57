/*
 * Holds the game's single WebSocket connection. Connect closes any earlier socket and opens a new
 * one with the login token. It then starts purchase recovery, the store reconnect and ping, and
 * runs a receive loop. Each complete text message is parsed as a packet and posted back to the
 * thread that called Connect before PacketHandlerEvent fires. Send chains outgoing packets so one
 * send runs at a time, and Close cancels and disposes the current socket.
 */
using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 遊戲長連線：一個文字框為一個封包 {"TM":"目標","Data":{...}}。
    /// 收到的封包回到主執行緒，以 PacketHandlerEvent 送出。
    /// </summary>
    public class WebSocketService : MonoSingleton<WebSocketService>
    {
        public const string SocketPath = "/ws";

        private ClientWebSocket _socket;
        private SynchronizationContext _mainThread;
        private CancellationTokenSource _cts;
        private Task _sending = Task.CompletedTask;

        /// <summary>
        /// 已要求連線（登入後為 true，登出或關閉後為 false）
        /// </summary>
        public bool IsConnectWs { get; private set; }

        public bool IsOpen => _socket != null && _socket.State == WebSocketState.Open;

        /// <summary>
        /// 以登入憑證連到目前線路；須在主執行緒呼叫
        /// </summary>
        public async void Connect()
        {
            Close();
            string protocol = StaticData.Inst.HttpsProtocol.StartsWith("https") ? "wss://" : "ws://";
            // Local copies keep this call on its own socket and token even after a later Connect
            // or Close replaces the fields.
            var socket = _socket = new ClientWebSocket();
            var cts = _cts = new CancellationTokenSource();
            // Captured so that packets, received off this thread after ConfigureAwait(false), are
            // handled here. With no context, Post runs handlers on the receive thread.
            _mainThread = SynchronizationContext.Current;
            IsConnectWs = true;
            try
            {
                string query = "?token=" + Uri.EscapeDataString(CacheData.Inst.LoginToken ?? string.Empty);
                await socket.ConnectAsync(new Uri(protocol + StaticData.Inst.Domain + SocketPath + query), cts.Token);
                Debug.Log($"[WebSocketService] open ({CacheData.Inst.Account})");
                LogEvent.Trigger(LogEventType.SendLog, new LogRequestData { Account = CacheData.Inst.Account, Message = "socket open" });
                // 登入（含重登）後連上：啟用補單並送出佇列中的補單
                IapOrphanRecovery.Inst.Enable();
                IapOrphanRecovery.Inst.Wake();
                Lobby.StoreEvent.Trigger(Lobby.StoreType.OnReconnect);
                // 連上後開始量測 Ping（system|time 往返）
                PingEvent.Trigger(PingEventType.Ping);
                await ReceiveLoop(socket, cts.Token);
            }
            catch (Exception e)
            {
                // A cancelled token means Close ended this connection, so no warning is logged.
                if (!cts.IsCancellationRequested) Debug.LogWarning("[WebSocketService] " + e.Message);
            }
        }

        private async Task ReceiveLoop(ClientWebSocket socket, CancellationToken ct)
        {
            var buffer = new byte[8192];
            var text = new StringBuilder();
            while (socket.State == WebSocketState.Open && !ct.IsCancellationRequested)
            {
                var r = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), ct).ConfigureAwait(false);
                if (r.MessageType == WebSocketMessageType.Close) break;
                text.Append(Encoding.UTF8.GetString(buffer, 0, r.Count));
                // A packet may span several frames; text collects them until EndOfMessage. With
                // the 8192-byte buffer, a 20000-byte message needs at least three reads.
                if (!r.EndOfMessage) continue;
                var packet = JObject.Parse(text.ToString());
                text.Clear();
                string tm = (string)packet["TM"];
                // A missing or non-object Data becomes an empty object, so handlers never get
                // null.
                var data = packet["Data"] as JObject ?? new JObject();
                Post(() => PacketHandlerEvent.Trigger(tm, data));
            }
        }

        private void Post(Action action)
        {
            if (_mainThread != null) _mainThread.Post(_ => action(), null);
            else action();
        }

        /// <summary>
        /// 送出一個封包；未連線時丟棄
        /// </summary>
        public void Send(string tm, JObject data)
        {
            // Dropped when not open; nothing is kept for a later connection.
            if (!IsOpen) return;
            var packet = new JObject { ["TM"] = tm, ["Data"] = data ?? new JObject() };
            var bytes = Encoding.UTF8.GetBytes(packet.ToString(Newtonsoft.Json.Formatting.None));
            var socket = _socket;
            // 一次只能有一個 SendAsync，依序排隊
            _sending = _sending.ContinueWith(_ => socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None)).Unwrap();
        }

        public void Close()
        {
            // 登出：停用補單，在途筆放回佇列待重登
            IapOrphanRecovery.Inst.Disable();
            PingEvent.Trigger(PingEventType.End);
            IsConnectWs = false;
            // Cancelling before disposing lets Connect tell a deliberate close from an error.
            _cts?.Cancel();
            _socket?.Dispose();
            _socket = null;
        }

        protected override void OnDestroy()
        {
            Close();
            base.OnDestroy();
        }
    }
}
