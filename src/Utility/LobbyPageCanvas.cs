/*
 * Base for lobby page canvases. On a GoTo event the canvas shows with a title chosen by the
 * subclass when the target matches its page, and hides for any other target. Other event types are
 * ignored.
 */
namespace Utility
{
    /// <summary>
    /// 大廳分頁的簡易畫面：LobbyEvent GoTo 自己的分頁時顯示，GoTo 別的分頁時收起
    /// </summary>
    public abstract class LobbyPageCanvas : PlainCanvas<LobbyEvent>
    {
        protected abstract LobbyTarget Page { get; }

        protected abstract string TitleOf(LobbyEvent e);

        public override void OnEventTrigger(LobbyEvent e)
        {
            if (e.Type != LobbyEventType.GoTo)
                return;
            if (e.LobbyTarget == Page) Show(TitleOf(e));
            else HideCanvas();
        }
    }
}
