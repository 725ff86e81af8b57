using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Utility.Singleton;

namespace QUAMEDOR
{
    /// <summary>
    /// 對戰中的桌面資料
    /// </summary>
    public class GameData : Singleton<GameData>
    {
        public bool IsFriendPK;
        public List<long> OverTimeArgs;
        public TableInit TableInitInfo;
        public TableResult TableFinishInfo;
        public int SceneID;
        public long ClubDayBossID;
        public long ClubWeekBossID;
        public Dictionary<int, BuffClass> UserKeepBuffReleaseID = new Dictionary<int, BuffClass>();
        public Dictionary<int, BuffClass> PlayerKeepBuffReleaseID = new Dictionary<int, BuffClass>();
        public Dictionary<int, AnomalyStateTimeInfo> AnomalyTimer = new Dictionary<int, AnomalyStateTimeInfo>();
        /// <summary>
        /// 本桌的我方、敵方玩家（依 self|info 的帳號分辨）
        /// </summary>
        public Player UserPlayerData = new Player();
        public Player EnemyPlayerData = new Player();

        /// <summary>
        /// 收到桌面資料時分出我方與敵方
        /// </summary>
        public void SetPlayers(TableInit tableInit)
        {
            if (tableInit?.Players == null) return;
            string self = Utility.CacheData.Inst.SelfInfo?.Account ?? "";
            foreach (var player in tableInit.Players)
            {
                if (player.Account == self) UserPlayerData = player;
                else EnemyPlayerData = player;
            }
        }

        /// <summary>
        /// 套用桌面資料：等下一幀（場上角色就緒）再重置角色狀態，然後通知套用完成
        /// </summary>
        public void SetTableInfo(TableInit tableInit, Action onApplied, Action resetCharacterStatus)
        {
            TableInitInfo = tableInit;
            SetPlayers(tableInit);
            ApplyAsync(onApplied, resetCharacterStatus).Forget();
        }

        private async UniTaskVoid ApplyAsync(Action onApplied, Action resetCharacterStatus)
        {
            await UniTask.NextFrame();
            resetCharacterStatus?.Invoke();
            onApplied?.Invoke();
        }
    }
}
