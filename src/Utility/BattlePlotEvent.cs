/*
 * Broadcasts a plot-battle event through EventMGR, reusing one static struct whose Type is set
 * before each send; only Type reaches listeners.
 */
using Utility.Event;

namespace Utility
{
    /// <summary>
    /// 劇情對戰事件：CheckEndCondition 於 PvE 回合結算後檢查關卡結束條件
    /// </summary>
    public struct BattlePlotEvent
    {
        public BattlePlotEventType Type;
        private static BattlePlotEvent s_event;

        public static void Trigger(BattlePlotEventType type, object a = null, int b = 0, int c = 0, object d = null, object e = null, object f = null, object g = null)
        {
            s_event.Type = type;
            EventMGR.SendNotify(s_event);
        }
    }

    public enum BattlePlotEventType
    {
        CheckEndCondition,
    }
}
