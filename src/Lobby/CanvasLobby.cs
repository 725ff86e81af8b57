using UnityEngine;
using Utility;

namespace Lobby
{
    /// <summary>大廳主畫面：分頁入口的解鎖與好友邀請</summary>
    public class CanvasLobby : MonoBehaviour
    {
        public static bool IsFriendEntryUnlocked() => true;

        public bool CheckEntryUnlocked(LobbyTarget target) => true;

        public void OpenFriendInvite() { }
    }

    /// <summary>新手營畫面</summary>
    public class CanvasTiroFrame : MonoBehaviour
    {
    }
}
