namespace Utility
{
    /// <summary>
    /// QA 子畫面：未完成訂單
    /// </summary>
    public class QA_PendingOrder : QA_CanvasPanel
    {
    }
}
