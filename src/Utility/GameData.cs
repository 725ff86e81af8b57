/*
 * Singleton holding the current battle table state: players, card selection, drop timings, table
 * snapshots, boss IDs, and buff and anomaly maps. SetTableInfo stores the table, splits its
 * players into self and enemy, then on the next frame runs the character reset followed by the
 * applied callback. All fields are public and read through the shared instance.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using QUAMEDOR;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 對戰中的桌面資料
    /// </summary>
    public class GameData : Singleton<GameData>
    {
        public bool IsFriendPK;
        /// <summary>
        /// 本機玩家（Account 用來在桌面資料中找自己）
        /// </summary>
        public Player UserPlayerData = new Player();
        /// <summary>
        /// 目前選取的卡池格位，-1 為未選
        /// </summary>
        public int SelectCardIndex = -1;
        /// <summary>
        /// 新卡掉落：[0] 掉落時間、[1] 回彈時間（秒）
        /// </summary>
        public List<float> dropDuration = new List<float> { 0.3f, 0.15f };
        /// <summary>
        /// 選卡完成後重排：[0] 掉落時間、[1] 回彈時間（秒）
        /// </summary>
        public List<float> selectDoneDropTime = new List<float> { 0.3f, 0.15f };
        public List<long> OverTimeArgs;
        public TableInit TableInitInfo;
        public TableResult TableFinishInfo;
        public TableResult TableResultInfo;
        public TableFinishCDBInfo TableFinishCDB;
        public int SceneID;
        public long ClubDayBossID;
        public long ClubWeekBossID;
        public Dictionary<int, BuffClass> UserKeepBuffReleaseID = new Dictionary<int, BuffClass>();
        public Dictionary<int, BuffClass> PlayerKeepBuffReleaseID = new Dictionary<int, BuffClass>();
        public Dictionary<int, AnomalyStateTimeInfo> AnomalyTimer = new Dictionary<int, AnomalyStateTimeInfo>();
        /// <summary>
        /// 本桌的敵方玩家
        /// </summary>
        public Player EnemyPlayerData = new Player();

        /// <summary>
        /// 收到桌面資料時依登入帳號分出我方與敵方
        /// </summary>
        public void SetPlayers(TableInit tableInit)
        {
            // A null table or a null player list leaves both player fields unchanged.
            if (tableInit?.Players == null) return;
            // A null account becomes an empty string, so it matches only players whose Account is
            // exactly empty.
            string self = CacheData.Inst.Account ?? "";
            foreach (var player in tableInit.Players)
            {
                // Every player that does not match becomes the enemy, so with more than two
                // players the last one listed wins. If no player matches, UserPlayerData keeps its
                // previous value.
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
            // Players are assigned at once, before the delayed callbacks run.
            SetPlayers(tableInit);
            // Forget starts the async method without awaiting it, so SetTableInfo returns before
            // either callback runs.
            ApplyAsync(onApplied, resetCharacterStatus).Forget();
        }

        private async UniTaskVoid ApplyAsync(Action onApplied, Action resetCharacterStatus)
        {
            await UniTask.NextFrame();
            // Either callback may be null and is then skipped, but the reset always runs before
            // onApplied.
            resetCharacterStatus?.Invoke();
            onApplied?.Invoke();
        }
    }
}
