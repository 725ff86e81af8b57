/*
 * Single-action event asking the support center canvas to open. Trigger sets the type on a shared
 * static instance and sends it through EventMGR.
 */
using Utility.Event;

namespace Utility
{
    public enum SupportCenterEventType
    {
        ShowCanvas,
    }

    /// <summary>
    /// 客服中心事件：ShowCanvas 開啟客服中心
    /// </summary>
    public struct SupportCenterEvent
    {
        public SupportCenterEventType Type;
        private static SupportCenterEvent s_event;

        public static void Trigger(SupportCenterEventType type)
        {
            s_event.Type = type;
            EventMGR.SendNotify(s_event);
        }
    }
}
