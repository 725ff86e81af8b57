/*
 * Broadcasts tutorial loading canvas commands through EventMGR, reusing one static struct that
 * Trigger overwrites before each send.
 */
using Utility.Event;

namespace Utility
{
    /// <summary>
    /// 教學載入畫面事件（CanvasTutorialLoading）
    /// </summary>
    public struct TutorialLoadingEvent
    {
        public TutorialLoadingEventType Type;
        /// <summary>SetLoadingTransition：是否開啟昵稱 → 教學的轉場</summary>
        public bool OpenLoadingTransition;

        private static TutorialLoadingEvent _event;

        public static void Trigger(TutorialLoadingEventType type, bool openLoadingTransition = false)
        {
            // Both fields are set on every call, so the transition flag is false for any call that
            // does not pass it.
            _event.Type = type;
            _event.OpenLoadingTransition = openLoadingTransition;
            EventMGR.SendNotify(_event);
        }
    }

    public enum TutorialLoadingEventType
    {
        SetLoadingTransition,
        ShowLoadingTransitionNickName,
        ShowTutorialGameLoading,
        ShowTutorialTransition,
        HideCanvas,
    }
}
