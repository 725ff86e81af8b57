namespace Utility
{
    /// <summary>
    /// 通行證說明（LobbyCreate.ClonePassInstructions 登記，由通行證畫面開）
    /// </summary>
    public class CanvasPassInstructions : PlainCanvas
    {
    }
}
