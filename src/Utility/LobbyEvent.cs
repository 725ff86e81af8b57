using Utility.Event;

namespace Utility
{
    /// <summary>大廳事件：進大廳、切分頁等</summary>
    public struct LobbyEvent
    {
        public LobbyEventType Type;
        public LobbyTarget Target;

        private static LobbyEvent s_event;

        public static void Trigger(LobbyEventType type, LobbyTarget target = LobbyTarget.None)
        {
            s_event.Type = type;
            s_event.Target = target;
            EventMGR.SendNotify(s_event);
        }
    }

    public enum LobbyEventType
    {
        In,
        GoTo,
        HideLobbyBottom,
    }
}
