/*
 * Static slots holding the latest club replies; packet handlers overwrite them, and each stays
 * null until first set.
 */
namespace Utility
{
    /// <summary>
    /// 社團資料的暫存（最近一次伺服器回覆）。
    /// </summary>
    public static class SocietiesCache
    {
        public static SocietiesMyInfo MyInfo;
        public static SocietiesWeekBossInfo WeekBoss;
        /// <summary>本週社團週王排行（RankType 1, WeekOffset 0）</summary>
        public static SocietiesWeekBossRankListInfo WeekBossRank;
    }
}
