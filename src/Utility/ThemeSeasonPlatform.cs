/*
 * Static entry points for theme season features. ThemeSeasonPlatform tracks the one opened event
 * and its close callback, ThemeSeasonLoginBonusPopup picks a login bonus event to show, and
 * TeamVsCache sends the current team match request. The shop and mini game classes only hold their
 * network service. OpenEvent refuses templates this build does not know and closes any open event
 * before recording the new one.
 */
using System;

namespace Utility
{
    /// <summary>
    /// 主題活動入口：依 TEMPLATE_TYPE 開活動頁；版本不認得的模板提示更新。
    /// </summary>
    public static class ThemeSeasonPlatform
    {
        public static ThemeSeasonPlatformNetService Service { get; set; }

        /// <summary>目前開著的活動與其關閉回呼</summary>
        public static SeasonEventClass OpenedEvent { get; private set; }
        private static Action _onClosed;

        public static bool IsEventSupported(SeasonEventClass ev)
        {
            return ev != null && SeasonTemplateType.IsKnown(ev.TEMPLATE_TYPE);
        }

        public static void OpenEvent(SeasonEventClass ev, Action onClosed, Action<string> toast)
        {
            if (!IsEventSupported(ev))
            {
                toast?.Invoke(FallbackText.Get((string)null, "請更新至最新版本", "请更新至最新版本", "Please update the game"));
                return;
            }
            // Closing first runs the previous event's close callback before this one's is stored,
            // so switching events does not drop it.
            CloseEvent();
            OpenedEvent = ev;
            _onClosed = onClosed;
            LobbyCreate.Register<CanvasThemeSeasonEvent>(() => LobbyCreate.Show<CanvasThemeSeasonEvent>($"活動：{ev.EVENT_ID} {ev.EVENT_NAME}（{ev.TEMPLATE_TYPE}）", null));
        }

        /// <summary>活動頁關閉（或換開別的活動）：呼叫開啟時給的關閉回呼</summary>
        public static void CloseEvent()
        {
            if (OpenedEvent == null)
                return;
            // State is cleared before the callback runs, so a callback that opens or closes an
            // event sees nothing open and cannot trigger itself again.
            Action onClosed = _onClosed;
            OpenedEvent = null;
            _onClosed = null;
            onClosed?.Invoke();
        }
    }

    /// <summary>賽季商店</summary>
    public static class ThemeSeasonShop
    {
        public static ThemeSeasonShopNetService Service { get; set; }
    }

    /// <summary>主題活動小遊戲</summary>
    public static class ThemeMiniGameFrame
    {
        public static ThemeMiniGameNetService Service { get; set; }
    }

    /// <summary>登入獎勵活動開放時，進大廳排入簽到彈窗</summary>
    public static class ThemeSeasonLoginBonusPopup
    {
        public static SeasonEventClass Queued { get; private set; }

        public static void TryQueue()
        {
            // Reset first, so Queued ends null when no login bonus event is open. The first match
            // in table order wins.
            Queued = null;
            long now = SeasonTime.NowMs();
            foreach (SeasonEventClass ev in Utility.Singleton.Singleton<SeasonEventTable>.Inst.GetAll())
            {
                if (ev.TEMPLATE_TYPE == SeasonTemplateType.LoginBonus && ev.IsOpen(now))
                {
                    Queued = ev;
                    return;
                }
            }
        }
    }

    /// <summary>陣營對抗：目前對戰資訊</summary>
    public static class TeamVsCache
    {
        public const string Target = "seasonactivity|teamvsCurrent";

        public static void RequestCurrent()
        {
            Utility.Singleton.Singleton<ClientSend>.Inst.Send(Target);
        }
    }
}
