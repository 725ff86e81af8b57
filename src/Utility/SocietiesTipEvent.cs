/*
 * Carries requests to show a small tip beside a target, show an info card with a title and
 * content, or hide the tip. Trigger overwrites every field of one shared static instance and sends
 * it through EventMGR, so any argument left out is reset to null or false.
 */
using UnityEngine;
using Utility.Event;

namespace Utility
{
    public enum SocietiesTipEventType
    {
        ShowTip,
        ShowInfo,
        HideTip,
    }

    /// <summary>
    /// 社團說明：ShowTip 目標旁的小氣泡；ShowInfo 說明卡（Title + Content）；HideTip 關閉。
    /// </summary>
    public struct SocietiesTipEvent
    {
        public SocietiesTipEventType Type;
        public RectTransform Target;
        public string Content;
        public string Title;
        public bool FitSmall;

        private static SocietiesTipEvent s_event;

        public static void Trigger(SocietiesTipEventType type, RectTransform target = null, string content = null,
            string title = null, bool fitSmall = false)
        {
            s_event.Type = type;
            s_event.Target = target;
            s_event.Content = content;
            s_event.Title = title;
            s_event.FitSmall = fitSmall;
            EventMGR.SendNotify(s_event);
        }
    }
}
