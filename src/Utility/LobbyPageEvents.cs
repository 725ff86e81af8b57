/*
 * Declares two lobby page event structs and their single-value type enums. Each struct has a
 * static Trigger that sets Type on one shared static instance and sends that instance through
 * EventMGR.
 */
using Utility.Event;

namespace Utility
{
    /// <summary>主線劇情頁事件</summary>
    public struct MainStoryEvent
    {
        public MainStoryEventType Type;
        private static MainStoryEvent s_event;

        public static void Trigger(MainStoryEventType type)
        {
            s_event.Type = type;
            EventMGR.SendNotify(s_event);
        }
    }

    public enum MainStoryEventType
    {
        ShowMainStory,
    }

    /// <summary>新手營事件</summary>
    public struct TiroEvent
    {
        public TiroEventType Type;
        private static TiroEvent s_event;

        public static void Trigger(TiroEventType type)
        {
            s_event.Type = type;
            EventMGR.SendNotify(s_event);
        }
    }

    public enum TiroEventType
    {
        ShowCanvas,
    }
}
