using Utility.Event;

namespace Utility
{
    /// <summary>大廳角色頁事件</summary>
    public struct LobbyCharacterEvent
    {
        public LobbyCharacterEventType Type;
        public CharacterListInfo CharacterListInfo;
        public SkinListInfo SkinListInfo;

        private static LobbyCharacterEvent s_event;

        public static void Trigger(LobbyCharacterEventType type, int a = 0, int b = 0, CharacterListInfo characterListInfo = null, object p4 = null, SkinListInfo skinListInfo = null)
        {
            s_event.Type = type;
            s_event.CharacterListInfo = characterListInfo;
            s_event.SkinListInfo = skinListInfo;
            EventMGR.SendNotify(s_event);
        }
    }

    public enum LobbyCharacterEventType
    {
        SetCharacterList,
        SetSkinListInfo,
    }
}
