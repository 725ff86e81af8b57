/*
 * Sends ping phase notifications through EventMGR, reusing one static struct whose Type is
 * overwritten on each Trigger.
 */
using Utility.Event;

namespace Utility
{
    /// <summary>
    /// Ping 事件：Ping 開始量測、Notify 收到伺服器時間回覆、End 停止
    /// </summary>
    public struct PingEvent
    {
        public PingEventType Type;

        private static PingEvent _event;

        public static void Trigger(PingEventType type)
        {
            _event.Type = type;
            EventMGR.SendNotify(_event);
        }
    }

    public enum PingEventType
    {
        Ping,
        Notify,
        End,
    }
}
