namespace Utility
{
    /// <summary>
    /// 聊天列表（LobbyCreate.CloneChatList 登記）
    /// </summary>
    public class CanvasChatList : PlainCanvas
    {
    }
}
