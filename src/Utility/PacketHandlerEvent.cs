/*
 * Broadcasts a received server packet as an event, reusing one static struct whose target and data
 * are overwritten on each Trigger before EventMGR.SendNotify receives it.
 */
using Newtonsoft.Json.Linq;
using Utility.Event;

namespace Utility
{
    /// <summary>
    /// 收到的伺服器封包：TM 為目標（如 "user|quit"），Data 為內容。由 BaseServicePacketHandler 分發。
    /// </summary>
    public struct PacketHandlerEvent
    {
        public string TM;
        public JObject Data;

        private static PacketHandlerEvent _event;

        public static void Trigger(string tm, JObject data)
        {
            _event.TM = tm;
            _event.Data = data;
            EventMGR.SendNotify(_event);
        }
    }
}
