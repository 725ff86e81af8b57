namespace Utility
{
    /// <summary>
    /// QA 子畫面：排位積分
    /// </summary>
    public class QA_RankScore : QA_CanvasPanel
    {
    }
}
