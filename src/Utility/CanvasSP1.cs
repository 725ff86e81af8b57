namespace Utility
{
    /// <summary>
    /// SP1 活動頁（LobbyCreate.CloneSP1 登記並顯示）
    /// </summary>
    public class CanvasSP1 : PlainCanvas
    {
    }
}
