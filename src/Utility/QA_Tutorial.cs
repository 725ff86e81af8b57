namespace Utility
{
    /// <summary>
    /// QA 子畫面：新手教學
    /// </summary>
    public class QA_Tutorial : QA_CanvasPanel
    {
    }
}
