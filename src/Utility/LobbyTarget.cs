namespace Utility
{
    /// <summary>大廳分頁／跳轉目的地</summary>
    public enum LobbyTarget
    {
        None,
        Lobby,
        Friend,
        Tiro,
        BattlePass,
        Societies,
        Clubs = Societies,
        Shop,
        Gacha,
        Character,
    }
}
