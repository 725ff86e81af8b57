/*
 * Theme season home page. The static Open finds or registers the canvas, stores a close callback,
 * and titles the page with the current season from SeasonTable, or with a no-season text when
 * GetCurrent returns null. Close runs the base close and then the stored callback.
 */
using System;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 主題季季首頁：Open 顯示目前的季，關閉時呼叫 onClose
    /// </summary>
    public class CanvasThemeSeasonHome : PlainCanvas
    {
        private Action _onClose;

        public static void Open(Action onClose)
        {
            if (!LobbyServiceLocator.Inst.TryGetService(out CanvasThemeSeasonHome canvas))
            {
                LobbyServiceLocator.Inst.RegisterMono<CanvasThemeSeasonHome>(null);
                canvas = LobbyServiceLocator.Inst.GetService<CanvasThemeSeasonHome>();
            }
            // Opening again replaces any callback that has not run yet.
            canvas._onClose = onClose;
            var season = Singleton<SeasonTable>.Inst.GetCurrent();
            canvas.Show(season == null ? "主題季：目前無季" : $"主題季：{season.SEASON_ID} {season.SEASON_NAME}");
        }

        protected override void Close()
        {
            base.Close();
            // The callback is cleared before it is invoked. A second Close therefore does not run
            // it again, and a callback that reopens the page keeps the new callback it sets.
            var onClose = _onClose;
            _onClose = null;
            onClose?.Invoke();
        }
    }
}
