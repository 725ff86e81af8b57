/*
 * Broadcasts club boss updates through EventMGR; Trigger overwrites one shared static instance
 * before each send, so an omitted week argument sends null rather than the previous week.
 */
using Utility.Event;

namespace Utility
{
    public enum SocietiesBossEventType
    {
        SetWeekInfo,
    }

    /// <summary>
    /// 社團首領：SetWeekInfo 帶本週週王資料（伺服器回覆）。
    /// </summary>
    public struct SocietiesBossEvent
    {
        public SocietiesBossEventType Type;
        public SocietiesWeekBossInfo Week;

        private static SocietiesBossEvent s_event;

        public static void Trigger(SocietiesBossEventType type, SocietiesWeekBossInfo week = null)
        {
            s_event.Type = type;
            s_event.Week = week;
            EventMGR.SendNotify(s_event);
        }
    }
}
