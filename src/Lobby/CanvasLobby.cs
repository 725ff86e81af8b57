/*
 * The lobby home canvas gates its entries by account score. FindLockingLevel looks up the
 * account-level row that enables a target and returns that row while the player's total score is
 * below its SCORE_SUM. CheckEntryUnlocked turns a locking row into a fade tip naming the row's
 * level. IsFriendEntryUnlocked asks the same question without an instance.
 */
using Utility;
using Utility.Singleton;

namespace Lobby
{
    /// <summary>
    /// 大廳主畫面：回到大廳首頁（LobbyEvent GoTo Lobby 顯示，去別的分頁收起）。
    /// 入口解鎖看帳號升等表：ENABLE_SYSTEM 列出該入口的那一級，帳號總積分要到該級的 SCORE_SUM。
    /// </summary>
    public class CanvasLobby : LobbyPageCanvas
    {
        /// <summary>好友入口是否解鎖</summary>
        public static bool IsFriendEntryUnlocked() => FindLockingLevel(LobbyTarget.Friend) == null;

        /// <summary>入口未解鎖時提示解鎖等級</summary>
        public bool CheckEntryUnlocked(LobbyTarget target)
        {
            AccountUpLvSet level = FindLockingLevel(target);
            if (level == null)
                return true;
            TipEvent.Trigger(TipEventType.Fade, string.Format(FallbackText.Get("", "帳號等級 {0} 開放", "账号等级 {0} 开放", "Unlocks at account level {0}"), level.SCORE_LV));
            return false;
        }

        /// <summary>帳號總積分還不到的、開啟此入口的那一級；已解鎖（或表未載入）回 null</summary>
        private static AccountUpLvSet FindLockingLevel(LobbyTarget target)
        {
            // While the level table has no parsed rows, every entry counts as unlocked.
            if (Singleton<AccountUpLvTable>.Inst.AccountUpLvParses == null)
                return null;
            AccountUpLvSet level = Singleton<AccountUpLvTable>.Inst.FindEnableSystemScore(target.ToString());
            // Missing self info counts as score 0. For example, with SCORE_SUM 500, a score of 320
            // locks the entry and a score of 500 unlocks it.
            int score = Singleton<CacheData>.Inst.SelfInfo?.Score ?? 0;
            // A target that no row enables is never locked.
            return level != null && score < level.SCORE_SUM ? level : null;
        }

        /// <summary>好友邀請頁：顯示自己的邀請資料</summary>
        public void OpenFriendInvite()
        {
            // Registering comes first so the service lookup on the next line can find the invite
            // canvas.
            LobbyCreate.Register<CanvasFriendInvite>(null);
            MonoSingleton<LobbyServiceLocator>.Inst.GetService<CanvasFriendInvite>().Open(Singleton<CacheData>.Inst.InviteInfo);
        }

        public void LeaveToLobbyHome()
        {
            // The position is set before the GoTo event is sent, so listeners already see Lobby.
            CacheData.Inst.SetNowPosition(NowPosition.Lobby);
            LobbyEvent.Trigger(LobbyEventType.GoTo, LobbyTarget.Lobby);
        }

        protected override LobbyTarget Page => LobbyTarget.Lobby;
        protected override string TitleOf(LobbyEvent e) => "大廳";
    }
}
