/*
 * Shows the own invite code and invite count; a null info gives an empty code and 0.
 */
namespace Utility
{
    /// <summary>
    /// 好友邀請頁（CanvasLobby.OpenFriendInvite 開啟）：自己的邀請碼與已邀請人數
    /// </summary>
    public class CanvasFriendInvite : PlainCanvas
    {
        public void Open(InviteInfo info) => Show($"好友邀請：{info?.InviteCode}（已邀請 {info?.InviteCount ?? 0}）");
    }
}
