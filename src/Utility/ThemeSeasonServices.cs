/*
 * Network services and packet handlers for theme season features. The event, platform and shop
 * services each hold a pending callback list that DropCallbacks clears. ThemeSeasonEventNetService
 * also picks the soonest upcoming main event of the current season as an advance hint. Each
 * handler's Process takes a reply's data object and does one of three things: stores it as the
 * latest reply, hands it to ThemeSeasonNet, or ends the waiting screen and opens the battle pass.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Utility.Singleton;

namespace Utility
{
    /// <summary>活動頁資料來源（伺服器或本機假資料）</summary>
    public interface IThemeSeasonEventService
    {
    }

    /// <summary>未同步賽季前的預設：沒有伺服器資料</summary>
    public class ThemeSeasonFakeService : IThemeSeasonEventService
    {
    }

    /// <summary>活動頁走伺服器</summary>
    public class ThemeSeasonEventNetService : IThemeSeasonEventService
    {
        private readonly List<Action> _callbacks = new List<Action>();

        /// <summary>下一個主活動的預告（登入時排入，大廳顯示後清掉）</summary>
        public SeasonEventClass PendingAdvanceHint { get; private set; }

        public void DropCallbacks()
        {
            _callbacks.Clear();
        }

        /// <summary>目前賽季還有尚未開放的主活動時，排入最近一個的預告</summary>
        public void TryQueueAdvanceHint()
        {
            // Cleared first, so the hint stays null when there is no current season or no future
            // main event.
            PendingAdvanceHint = null;
            long now = SeasonTime.NowMs();
            SeasonClass season = Singleton<SeasonTable>.Inst.GetCurrent(now);
            if (season == null)
                return;
            foreach (SeasonEventClass ev in Singleton<SeasonEventTable>.Inst.GetMainEvents(season.SEASON_ID))
            {
                // Keeps the earliest OPEN_TIME strictly after now. An event opening exactly now is
                // skipped, and on equal times the first in table order stays. Example: with opens
                // at now+5 min and now+1 h, the hint is the +5 min event.
                if (ev.OPEN_TIME > now && (PendingAdvanceHint == null || ev.OPEN_TIME < PendingAdvanceHint.OPEN_TIME))
                    PendingAdvanceHint = ev;
            }
        }
    }

    /// <summary>活動入口（平台頁）走伺服器</summary>
    public class ThemeSeasonPlatformNetService
    {
        private readonly List<Action> _callbacks = new List<Action>();

        public void DropCallbacks()
        {
            _callbacks.Clear();
        }
    }

    /// <summary>賽季商店走伺服器</summary>
    public class ThemeSeasonShopNetService
    {
        private readonly List<Action> _callbacks = new List<Action>();

        public void DropCallbacks()
        {
            _callbacks.Clear();
        }
    }

    /// <summary>小遊戲：向伺服器要玩家各關紀錄</summary>
    public class ThemeMiniGameNetService
    {
        public const string Target = BaseService.BaseServiceS2CEvent.SeasonactivityMiniGameList;

        /// <summary>最近一次回包</summary>
        public JObject Last { get; private set; }

        public void RequestList()
        {
            Singleton<ClientSend>.Inst.Send(Target);
        }

        public void OnList(JObject data)
        {
            // Replaces the previous reply; Last is null until the first list arrives.
            Last = data;
        }
    }

    /// <summary>seasonactivity|minigameList 回包交給 ThemeSeasonNet.MiniGameService</summary>
    public class SeasonactivityMiniGameListComment : IPacketHandler
    {
        public void Process(JObject data)
        {
            ThemeSeasonNet.MiniGameService.OnList(data);
        }
    }

    /// <summary>seasonactivity|info 回包交給 ThemeSeasonNet.OnInfo</summary>
    public class SeasonactivityInfoComment : IPacketHandler
    {
        public void Process(JObject data)
        {
            ThemeSeasonNet.OnInfo(data);
            // Logs after OnInfo, so IsActive shows the state this reply produced.
            UnityEngine.Debug.Log($"[ThemeSeasonNet] info s:{ThemeSeasonNet.SourceOf(data)} active:{ThemeSeasonNet.IsActive}");
        }
    }

    /// <summary>seasonactivity|storyList：最近一次的內容保存在 Last</summary>
    public class SeasonactivityStoryListComment : IPacketHandler
    {
        /// <summary>
        /// Static, so it is shared by all handler instances and holds only the most recent
        /// storyList reply.
        /// </summary>
        public static JObject Last;

        public void Process(JObject data)
        {
            Last = data;
        }
    }

    /// <summary>passticket|info：通行證畫面建好後的資料；收到即結束等待，開通行證畫面</summary>
    public class PassticketInfoComment : IPacketHandler
    {
        public void Process(JObject data)
        {
            // Waiting ends even when no CanvasBattlePass service is registered; in that case the
            // data is dropped.
            WaitingEvent.Trigger(WaitingEventType.EndWaiting);
            if (LobbyServiceLocator.Inst.TryGetService(out CanvasBattlePass pass))
                pass.Open(Lobby.PassTicketInfoListComment.ViewPassTicketID, data);
        }
    }

    /// <summary>
    /// seasonactivity|teamvsCurrent：陣營對抗目前對戰資訊（尚無讀取者，保留最後一筆）
    /// </summary>
    public class TeamVsCurrentComment : IPacketHandler
    {
        public static JObject Last;

        public void Process(JObject data)
        {
            Last = data;
        }
    }
}
