/*
 * Entry points into the club lobby page and the club shop event. Open registers CanvasSocieties
 * with LobbyCreate and then sends a GoTo event for the Societies target, and OpenInit takes the
 * same path. The shop event carries the caller's club info and the tab to open.
 */
using Utility.Event;

namespace Utility
{
    /// <summary>
    /// 社團入口與商店（時裝獲取來源「社團商店」的跳轉）
    /// </summary>
    public static class SocietiesDefine
    {
        /// <summary>自己的社團 ID；0 表示沒有社團</summary>
        public static int MyClubID;
    }

    public static class SocietiesEntry
    {
        public static void Open()
        {
            LobbyCreate.Register<CanvasSocieties>(null);
            LobbyEvent.Trigger(LobbyEventType.GoTo, LobbyTarget.Societies);
        }

        /// <summary>沒有社團時的加入頁（社團分頁的初始畫面）</summary>
        public static void OpenInit()
        {
            Open();
        }
    }

    /// <summary>社團商店紅點（沒有顯示紅點的地方，看過無事可記）</summary>
    public static class SocietiesShopRedDot
    {
        public static void MarkSeen()
        {
        }
    }

    /// <summary>
    /// 社團商店事件：OpenShop 帶自己的社團資訊與分頁
    /// </summary>
    public struct SocietiesShopEvent
    {
        public SocietiesShopEventType Type;
        public SocietiesMyInfo MyInfo;
        public SocietiesShopTab Tab;

        public static void Trigger(SocietiesShopEventType type, SocietiesMyInfo myInfo, object a, object b, SocietiesShopTab tab)
        {
            // Unlike the other club events, a new event value is built on every call rather than
            // reusing a static instance.
            EventMGR.SendNotify(new SocietiesShopEvent { Type = type, MyInfo = myInfo, Tab = tab });
        }
    }

    public enum SocietiesShopEventType
    {
        OpenShop,
    }
}
