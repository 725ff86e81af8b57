/*
 * Delivers a week-boss ranking reply through EventMGR. Trigger rewrites the type and snapshot on
 * one shared static instance before sending, so leaving out the snapshot sends null, not the
 * previous one.
 */
using Utility.Event;

namespace Utility
{
    public enum SocietiesWeekBossRankEventType
    {
        SetWeekBossRank,
    }

    /// <summary>
    /// 週王排行回覆（社團榜 RankType 1 / 成員榜 RankType 0）。
    /// </summary>
    public struct SocietiesWeekBossRankEvent
    {
        public SocietiesWeekBossRankEventType Type;
        public SocietiesWeekBossRankListInfo Snapshot;

        private static SocietiesWeekBossRankEvent s_event;

        public static void Trigger(SocietiesWeekBossRankEventType type, SocietiesWeekBossRankListInfo snapshot = null)
        {
            s_event.Type = type;
            s_event.Snapshot = snapshot;
            EventMGR.SendNotify(s_event);
        }
    }
}
