namespace Utility
{
    /// <summary>
    /// 轉蛋（UICreationService.OpenGacha 登記並顯示）
    /// </summary>
    public class CanvasGacha : PlainCanvas
    {
    }
}
