using Utility.Event;

namespace Utility
{
    /// <summary>
    /// 大廳角色事件（CanvasBackground、衣櫃）
    /// </summary>
    public struct LobbyCharacterEvent
    {
        public LobbyCharacterEventType Type;
        public int CharacterID;
        public int CharacterSkin;

        private static LobbyCharacterEvent _event;

        public static void Trigger(LobbyCharacterEventType type, int characterID = 0, int characterSkin = 0)
        {
            _event.Type = type;
            _event.CharacterID = characterID;
            _event.CharacterSkin = characterSkin;
            EventMGR.SendNotify(_event);
        }
    }

    public enum LobbyCharacterEventType
    {
        /// <summary>角色列表已重新取得（CacheData.CharacterListInfo）</summary>
        ReloadCharacterList,
    }
}
