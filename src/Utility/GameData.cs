using System;
using System.Collections.Generic;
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
        /// 套用桌面資料：先重置角色狀態，再通知套用完成
        /// </summary>
        public void SetTableInfo(TableInit tableInit, Action onApplied, Action resetCharacterStatus)
        {
            TableInitInfo = tableInit;
            resetCharacterStatus?.Invoke();
            onApplied?.Invoke();
        }
    }
}
