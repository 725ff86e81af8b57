using Utility;

namespace Lobby
{
    /// <summary>
    /// 大廳主畫面：回到大廳首頁
    /// </summary>
    public class CanvasLobby : BaseUIController
    {
        public void LeaveToLobbyHome()
        {
            CacheData.Inst.SetNowPosition(NowPosition.Lobby);
            LobbyEvent.Trigger(LobbyEventType.GoTo, LobbyTarget.Lobby);
        }
    }
}
