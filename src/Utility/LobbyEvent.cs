using Utility.Event;

namespace Utility
{
    public enum LobbyEventType
    {
        HideAllCanvas,
        MenuChanged,
    }

    /// <summary>
    /// 大廳事件：每次 Trigger 覆寫共用實例後送出。
    /// </summary>
    public struct LobbyEvent
    {
        public LobbyEventType Type;

        private static LobbyEvent s_event;

        public static void Trigger(LobbyEventType type)
        {
            s_event.Type = type;
            EventMGR.SendNotify(s_event);
        }
    }
}
