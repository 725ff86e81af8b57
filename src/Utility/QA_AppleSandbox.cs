namespace Utility
{
    /// <summary>
    /// QA 子畫面：Apple 沙盒儲值
    /// </summary>
    public class QA_AppleSandbox : QA_CanvasPanel
    {
    }
}
