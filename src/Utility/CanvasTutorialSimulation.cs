/*
 * Tutorial simulation screen whose only behaviour is hiding itself when its data is initialized.
 */
namespace Utility
{
    /// <summary>
    /// 新手教學模擬戰畫面（預設隱藏，教學流程開啟）
    /// </summary>
    public class CanvasTutorialSimulation : BaseUIController
    {
        protected override void InitializeData()
        {
            base.InitializeData();
            HideCanvas();
        }
    }
}
