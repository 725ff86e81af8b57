namespace Lobby
{
    /// <summary>
    /// 公告事件種類
    /// </summary>
    public enum AnnouncementEventType
    {
        /// <summary>公告清單到達（附清單）</summary>
        UpdateList,
        /// <summary>打開公告畫面</summary>
        Show,
        /// <summary>關閉公告畫面</summary>
        Hide,
    }
}
