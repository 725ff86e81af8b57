/*
 * Theme season event page whose Close runs the base close first and then calls
 * ThemeSeasonPlatform.CloseEvent.
 */
namespace Utility
{
    /// <summary>
    /// 主題季活動頁（ThemeSeasonPlatform.OpenEvent 登記並顯示）：關閉時通知 ThemeSeasonPlatform
    /// </summary>
    public class CanvasThemeSeasonEvent : PlainCanvas
    {
        protected override void Close()
        {
            base.Close();
            ThemeSeasonPlatform.CloseEvent();
        }
    }
}
