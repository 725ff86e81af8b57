/*
 * Serializable data shapes for the week boss reply and its rank snapshot; the boss info nests last
 * week's data in Prev as another instance of itself.
 */
using System;
using System.Collections.Generic;

namespace Utility
{
    /// <summary>
    /// 週王資料（club|weekbossprizegetrecord 回覆）：本週結算時間、我的傷害、里程碑各階與領取紀錄；Prev 為上週。
    /// </summary>
    [Serializable]
    public class SocietiesWeekBossInfo
    {
        public long WeekID;
        /// <summary>本週結算時間（ms）；0 為未知</summary>
        public long EndTime;
        public bool Settled;
        /// <summary>社團本週已達討伐目標（碎片獎勵 ×1.5）</summary>
        public bool TargetCleared;
        /// <summary>我的總傷害；負值 = 無資料</summary>
        public long MyDamage = -1;
        /// <summary>
        /// Starts as an empty list, not null.
        /// </summary>
        public List<SocietiesMilestoneInfo> Tiers = new List<SocietiesMilestoneInfo>();
        /// <summary>
        /// Stays null unless filled; the same shape as this week's data.
        /// </summary>
        public SocietiesWeekBossInfo Prev;
    }

    /// <summary>
    /// 週王排行快照：RankType 1 社團榜 / 0 成員榜；WeekOffset 0 本週 / 1 上週。
    /// </summary>
    [Serializable]
    public class SocietiesWeekBossRankListInfo
    {
        public int RankType;
        public int WeekOffset;
        public long WeekID;
        public bool MyTargetCleared;
        /// <summary>
        /// Defaults to 0, unlike the boss info's MyDamage, which uses -1 for no data.
        /// </summary>
        public long MyDamage;
    }
}
