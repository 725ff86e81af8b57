namespace Utility
{
    /// <summary>
    /// SP1 兌換頁（LobbyCreate.CloneSP1Exchange 登記並顯示）
    /// </summary>
    public class CanvasSP1Exchange : PlainCanvas
    {
    }
}
