using Newtonsoft.Json.Linq;

namespace Utility
{
    /// <summary>
    /// system|time 服务器时间；最近一次的內容保存在 Last；通知 Ping 量測
    /// </summary>
    public class SystemTimeComment : IPacketHandler
    {
        public static JObject Last;

        public void Process(JObject data)
        {
            Last = data;
            PingEvent.Trigger(PingEventType.Notify);
        }
    }
}
