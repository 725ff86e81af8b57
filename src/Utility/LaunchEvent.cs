/*
 * Sends launch-stage notifications by reusing one static instance.
 */
using Utility.Event;

namespace Utility
{
    /// <summary>
    /// 啟動流程事件：LoadBGMFinish 由 CanvasSound 在 BGM 清單載入成功時送出
    /// </summary>
    public struct LaunchEvent
    {
        public LaunchEventType Type;

        /// <summary>
        /// Reused on every Trigger; only Type is set before sending.
        /// </summary>
        private static LaunchEvent s_event;

        public static void Trigger(LaunchEventType type)
        {
            s_event.Type = type;
            EventMGR.SendNotify(s_event);
        }
    }

    public enum LaunchEventType
    {
        LoadBGMFinish,
    }
}
