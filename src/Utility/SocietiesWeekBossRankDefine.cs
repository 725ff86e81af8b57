/*
 * Shared week-boss ranking text and a check that is true only when endTime is positive and the
 * cached join time, 0 if unknown, is later than it.
 */
namespace Utility
{
    /// <summary>
    /// 週王排行的共用判斷與文案。
    /// </summary>
    public static class SocietiesWeekBossRankDefine
    {
        public static string NotInClubLastWeekText => "該週尚未加入社團";

        /// <summary>我加入社團的時間晚於該週結算（endTime, ms）</summary>
        public static bool JoinedAfterWeek(long endTime)
        {
            long joinTime = SocietiesCache.MyInfo?.JoinTime ?? 0;
            return endTime > 0 && joinTime > endTime;
        }
    }
}
