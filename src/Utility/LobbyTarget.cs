/*
 * Lists the destinations a lobby GoTo event can name. LobbyPageCanvas compares them against its
 * page.
 */
namespace Utility
{
    /// <summary>
    /// 大廳跳轉目的地
    /// </summary>
    public enum LobbyTarget
    {
        None,
        Lobby,
        Shop,
        Clubs,
        Societies,
        Friend,
        Tiro,
        BattlePass,
        Gacha,
        Character,
    }
}
