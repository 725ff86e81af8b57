/*
 * Broadcasts a flash or custom vibration request, with duration and strength, through EventMGR,
 * overwriting one shared static struct before each send.
 */
using Utility.Event;

namespace Utility
{
    /// <summary>
    /// 震動事件：duration 秒、size 強度
    /// </summary>
    public struct VibrationEvent
    {
        public VibrationEventType Type;
        public float Duration;
        public float Size;
        /// <summary>
        /// Shared by every Trigger call; all three fields are rewritten each time.
        /// </summary>
        private static VibrationEvent s_event;

        public static void Trigger(VibrationEventType type, float duration, float size)
        {
            s_event.Type = type;
            s_event.Duration = duration;
            s_event.Size = size;
            EventMGR.SendNotify(s_event);
        }
    }

    public enum VibrationEventType
    {
        Flash,
        CustomVibration,
    }
}
