/*
 * Ranking guide; ShowFromStart passes the first-step label to Show.
 */
namespace Utility
{
    /// <summary>
    /// 排位引導（BaseCreate.CloneRankingGuide 登記）
    /// </summary>
    public class CanvasRankingGuide : PlainCanvas
    {
        public void ShowFromStart() => Show("排位引導：第 1 步");
    }
}
