/*
 * Publishes quick tip events through EventMGR by filling one static event value with type, text,
 * level and bonus and sending it.
 */
using Utility.Event;

namespace Utility
{
    /// <summary>
    /// 快速提示事件：PassTicket 為結算後的通行證經驗提示（文字、等級、加成倍率）
    /// </summary>
    public struct FastTipEvent
    {
        public FastTipEventType Type;
        public string Text;
        public int Level;
        public float Bonus;
        private static FastTipEvent s_event;

        /// <summary>
        /// Level and bonus default to 0, so a call with text only clears the values from the
        /// previous trigger.
        /// </summary>
        public static void Trigger(FastTipEventType type, string text, int level = 0, float bonus = 0f)
        {
            s_event.Type = type;
            s_event.Text = text;
            s_event.Level = level;
            s_event.Bonus = bonus;
            EventMGR.SendNotify(s_event);
        }
    }

    public enum FastTipEventType
    {
        PassTicket,
    }
}
