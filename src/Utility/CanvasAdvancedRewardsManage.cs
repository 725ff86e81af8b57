namespace Utility
{
    /// <summary>
    /// 通行證進階獎勵（LobbyCreate.CloneAdvancedRewardsManage 登記，由通行證畫面開）
    /// </summary>
    public class CanvasAdvancedRewardsManage : PlainCanvas
    {
    }
}
