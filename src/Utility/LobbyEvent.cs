using Utility.Event;

namespace Utility
{
    /// <summary>
    /// 大廳事件
    /// </summary>
    public struct LobbyEvent
    {
        public LobbyEventType Type;

        private static LobbyEvent _event;

        public static void Trigger(LobbyEventType type)
        {
            _event.Type = type;
            EventMGR.SendNotify(_event);
        }
    }

    public enum LobbyEventType
    {
        DoOpenRegisterCanvas,
        DoLogOut,
        ShowQA,
        KickOut,
    }
}
