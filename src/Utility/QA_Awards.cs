namespace Utility
{
    /// <summary>
    /// QA 子畫面：獎勵
    /// </summary>
    public class QA_Awards : QA_CanvasPanel
    {
    }
}
