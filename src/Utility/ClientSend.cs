using Newtonsoft.Json.Linq;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 對伺服器的請求；回覆由 BaseServicePacketHandler 依 TM 分發
    /// </summary>
    public class ClientSend : Singleton<ClientSend>
    {
        public void Send(string tm, JObject data = null)
        {
            MonoSingleton<WebSocketService>.Inst.Send(tm, data);
        }

        /// <summary>
        /// 離開房間；s 為離場原因
        /// </summary>
        public void UserQuit(string s)
        {
            Send(BaseService.BaseServiceS2CEvent.UserQuit, new JObject { ["s"] = s });
        }

        /// <summary>
        /// 取伺服器時間（回覆 system|time，亦用於量 Ping）
        /// </summary>
        public void SystemTime()
        {
            Send(BaseService.BaseServiceS2CEvent.SystemTime);
        }
    }
}
