/*
 * Broadcasts milestone panel open, close and record-update events through one reused static
 * instance. The prize record handler sends RecordUpdated with no data, after it has stored the new
 * week in SocietiesCache.WeekBoss.
 */
using Utility.Event;

namespace Utility
{
    public enum SocietiesMilestoneEventType
    {
        OpenMilestone,
        CloseMilestone,
        RecordUpdated,
    }

    /// <summary>
    /// 個人里程碑面板：開啟（帶我的社團與週王資料，可為 null）、關閉、領獎紀錄更新。
    /// </summary>
    public struct SocietiesMilestoneEvent
    {
        public SocietiesMilestoneEventType Type;
        public SocietiesMyInfo MyInfo;
        public SocietiesWeekBossInfo Week;

        private static SocietiesMilestoneEvent s_event;

        public static void Trigger(SocietiesMilestoneEventType type, SocietiesMyInfo myInfo = null,
            SocietiesWeekBossInfo week = null)
        {
            s_event.Type = type;
            s_event.MyInfo = myInfo;
            s_event.Week = week;
            EventMGR.SendNotify(s_event);
        }
    }
}
