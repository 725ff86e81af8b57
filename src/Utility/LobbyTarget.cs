namespace Utility
{
    /// <summary>
    /// 大廳頁面
    /// </summary>
    public enum LobbyTarget
    {
        None,
        Lobby,
        Character,
    }
}
