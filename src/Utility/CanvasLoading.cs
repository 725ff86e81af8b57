/*
 * Plain loading canvas with no logic of its own; it only starts hidden after initialization.
 */
namespace Utility
{
    /// <summary>
    /// 一般載入畫面（預設隱藏，由各模組 ShowCanvas/HideCanvas 控制）
    /// </summary>
    public class CanvasLoading : BaseUIController
    {
        protected override void InitializeData()
        {
            base.InitializeData();
            HideCanvas();
        }
    }
}
