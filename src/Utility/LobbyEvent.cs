using Utility.Event;

namespace Utility
{
    /// <summary>
    /// 大廳事件：GoTo 切換大廳頁面（LobbyTarget）
    /// </summary>
    public struct LobbyEvent
    {
        public LobbyEventType Type;
        public LobbyTarget LobbyTarget;

        private static LobbyEvent _event;

        public static void Trigger(LobbyEventType type, LobbyTarget lobbyTarget = LobbyTarget.None)
        {
            _event.Type = type;
            _event.LobbyTarget = lobbyTarget;
            EventMGR.SendNotify(_event);
        }
    }
}
