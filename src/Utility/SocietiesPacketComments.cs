/*
 * Handlers for club server replies: each one turns the JSON payload into its model with
 * Newtonsoft, stores it in a cache, then raises the matching event. The cache is written before
 * the events, so a listener that reads the cache during an event sees the new data.
 */
using Newtonsoft.Json.Linq;

namespace Utility
{
    /// <summary>
    /// club|weekbossprizegetrecord 週王里程碑資料：存入 SocietiesCache.WeekBoss，送出 SetWeekInfo 與 RecordUpdated。
    /// </summary>
    public class SocietiesWeekBossPrizeRecordComment : IPacketHandler
    {
        public void Process(JObject data)
        {
            var week = data.ToObject<SocietiesWeekBossInfo>();
            // The whole reply replaces the cached week, including its Prev part.
            SocietiesCache.WeekBoss = week;
            SocietiesBossEvent.Trigger(SocietiesBossEventType.SetWeekInfo, week);
            SocietiesMilestoneEvent.Trigger(SocietiesMilestoneEventType.RecordUpdated);
        }
    }

    /// <summary>
    /// club|weekbossrank 週王排行：本週社團榜存入 SocietiesCache.WeekBossRank，送出 SetWeekBossRank。
    /// </summary>
    public class SocietiesWeekBossRankComment : IPacketHandler
    {
        public void Process(JObject data)
        {
            var snapshot = data.ToObject<SocietiesWeekBossRankListInfo>();
            // Only the current week's club list (type 1, offset 0) is cached; every other snapshot
            // is broadcast without being cached.
            if (snapshot.RankType == 1 && snapshot.WeekOffset == 0)
                SocietiesCache.WeekBossRank = snapshot;
            SocietiesWeekBossRankEvent.Trigger(SocietiesWeekBossRankEventType.SetWeekBossRank, snapshot);
        }
    }

    /// <summary>
    /// club|racegroupresult 社團競賽分組結算：存入 CacheData.ClubRaceGroupResult，送出 ParseResult。
    /// </summary>
    public class ClubRaceGroupResultComment : IPacketHandler
    {
        public const string Target = "club|racegroupresult";

        public void Process(JObject data)
        {
            var result = data.ToObject<ClubRaceGroupResult>();
            CacheData.Inst.ClubRaceGroupResult = result;
            ClubRaceGroupResultEvent.Trigger(ClubRaceGroupResultEvent.EventType.ParseResult, result);
        }
    }
}
