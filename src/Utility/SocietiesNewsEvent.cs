/*
 * Broadcasts a request to open the club news view on a given tab; Trigger overwrites one shared
 * static instance and then sends it through EventMGR.
 */
using Utility.Event;

namespace Utility
{
    public enum SocietiesNewsEventType
    {
        OpenNews,
    }

    public enum SocietiesNewsTab
    {
        Chat,
    }

    /// <summary>
    /// 社團消息事件：OpenNews 開啟社團消息的 Tab 分頁
    /// </summary>
    public struct SocietiesNewsEvent
    {
        public SocietiesNewsEventType Type;
        public SocietiesNewsTab Tab;
        private static SocietiesNewsEvent s_event;

        public static void Trigger(SocietiesNewsEventType type, SocietiesNewsTab tab)
        {
            s_event.Type = type;
            s_event.Tab = tab;
            EventMGR.SendNotify(s_event);
        }
    }
}
