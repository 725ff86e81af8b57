using Utility.Event;

namespace Utility
{
    /// <summary>
    /// 大廳事件：進大廳、切分頁等
    /// </summary>
    public struct LobbyEvent
    {
        public LobbyEventType Type;
        public LobbyTarget Target;

        private static LobbyEvent _event;

        public static void Trigger(LobbyEventType type, LobbyTarget target = LobbyTarget.None)
        {
            _event.Type = type;
            _event.Target = target;
            EventMGR.SendNotify(_event);
        }
    }

    public enum LobbyEventType
    {
        DoOpenRegisterCanvas,
        DoLogOut,
        In,
        GoTo,
        HideLobbyBottom,
    }
}
