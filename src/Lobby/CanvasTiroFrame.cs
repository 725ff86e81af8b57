/*
 * Shows this canvas titled 新手營 when a ShowCanvas TiroEvent arrives; other types are ignored.
 */
using Utility;

namespace Lobby
{
    /// <summary>新手營畫面（LobbyCreate.CloneTiroFrame 登記）：TiroEvent ShowCanvas 開啟</summary>
    public class CanvasTiroFrame : PlainCanvas<TiroEvent>
    {
        public override void OnEventTrigger(TiroEvent e)
        {
            if (e.Type == TiroEventType.ShowCanvas) Show("新手營");
        }
    }
}
