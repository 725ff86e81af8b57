/*
 * Broadcasts general club events; Trigger reuses one static instance, so calls without myInfo send
 * null, not the last value sent.
 */
using Utility.Event;

namespace Utility
{
    public enum SocietiesEventType
    {
        CloseInfo,
        SetMyInfo,
        OpenInfo,
    }

    /// <summary>
    /// 社團事件：CloseInfo 關閉社團相關畫面；SetMyInfo 更新我的社團資料；OpenInfo 開啟社團資訊。
    /// </summary>
    public struct SocietiesEvent
    {
        public SocietiesEventType Type;
        public SocietiesMyInfo MyInfo;

        private static SocietiesEvent s_event;

        public static void Trigger(SocietiesEventType type, SocietiesMyInfo myInfo = null)
        {
            s_event.Type = type;
            s_event.MyInfo = myInfo;
            EventMGR.SendNotify(s_event);
        }
    }
}
