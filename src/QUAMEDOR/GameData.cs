using System;
using System.Collections.Generic;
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
        public TableResult TableResultInfo;
        public TableFinishCDBInfo TableFinishCDB;
        /// <summary>自己（Account 比對 TableResult.Players）</summary>
        public Player UserPlayerData = new Player();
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
