/*
 * Broadcasts the tutorial part two signal through EventMGR, setting the type on a shared static
 * struct before each send.
 */
using Utility.Event;

namespace Utility
{
    /// <summary>
    /// 教學第二段事件：StartTutorialStep2 於長轉場播完後送出
    /// </summary>
    public struct TutorialPart2Event
    {
        public TutorialPart2Type Type;

        private static TutorialPart2Event _event;

        public static void Trigger(TutorialPart2Type type)
        {
            _event.Type = type;
            EventMGR.SendNotify(_event);
        }
    }

    public enum TutorialPart2Type
    {
        StartTutorialStep2,
    }
}
