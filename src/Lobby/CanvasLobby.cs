using Utility;

namespace Lobby
{
    /// <summary>
    /// 大廳主畫面：回到大廳首頁
    /// </summary>
    public class CanvasLobby : BaseUIController
    {
        /// <summary>好友入口是否解鎖</summary>
        public static bool IsFriendEntryUnlocked() => true;

        public bool CheckEntryUnlocked(LobbyTarget target) => true;

        public void OpenFriendInvite() { }

        public void LeaveToLobbyHome()
        {
            CacheData.Inst.SetNowPosition(NowPosition.Lobby);
            LobbyEvent.Trigger(LobbyEventType.GoTo, LobbyTarget.Lobby);
        }
    }
}
