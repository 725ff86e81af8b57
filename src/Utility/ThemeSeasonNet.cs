/*
 * Static entry point for the season network flow. It sends info requests, keeps client-side sets
 * of claimable season, event and pass-ticket IDs, and applies info replies to local tables.
 * RequestOnLobbyEnter and RefreshClaimable send SeasonactivityInfo with a source tag; the reply
 * reaches OnInfo, which calls ApplyInfo and then drains the callbacks queued by RefreshClaimable.
 * For replies not tagged as red-dot refreshes, ApplyInfo also syncs server time, rewrites the
 * season, event, mini-game and milestone tables, installs the net services, and triggers follow-up
 * requests. ResetClaimable and DropPageCallbacks clear that shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 熱血賽季 NetService 的靜態入口。
    /// </summary>
    public static partial class ThemeSeasonNet
    {
        /// <summary>
        /// Source tags sent with requests and read back from a reply's "s" field to tell which
        /// request the reply answers.
        /// </summary>
        public const string SourceLobbyEnter = "LobbyEnter";
        public const string SourcePass = "ThemeSeasonPass";
        public const string SourceShop = "ThemeSeasonShop";
        public const string SourceRedDot = "ThemeSeasonRedDot";

        /// <summary>
        /// IDs that the last accepted info reply marked true; ReadClaimable replaces each set's
        /// contents on every such reply.
        /// </summary>
        private static readonly HashSet<long> SeasonClaimable = new HashSet<long>();
        private static readonly HashSet<long> EventClaimable = new HashSet<long>();

        private static readonly HashSet<long> PassTicketClaimable = new HashSet<long>();

        /// <summary>
        /// Callbacks waiting for the next info reply; OnInfo runs and clears all of them at once,
        /// whichever request that reply answers.
        /// </summary>
        private static readonly List<Action> ClaimableLoading = new List<Action>();

        /// <summary>查前端快取的通行證可領狀態。</summary>
        /// <param name="passTicketId">通行證 ID。</param>
        /// <returns>true：伺服器列表含此 ID 為可領。</returns>
        public static bool IsPassTicketClaimable(int passTicketId)
        {
            // The int ID is widened to long for the lookup.
            return PassTicketClaimable.Contains(passTicketId);
        }

        public static readonly ThemeSeasonEventNetService EventService = new ThemeSeasonEventNetService();
        public static readonly ThemeSeasonPlatformNetService PlatformService = new ThemeSeasonPlatformNetService();
        public static readonly ThemeSeasonShopNetService ShopService = new ThemeSeasonShopNetService();

        public static readonly ThemeMiniGameNetService MiniGameService = new ThemeMiniGameNetService();

        private static readonly Dictionary<string, string> GoFieldOverrides = new Dictionary<string, string>
        {
            { "MiniGameLevelID", "MINIGAME_LEVEL_ID" },
            { "Remark", "備註" }
        };

        /// <summary>
        /// True while ThemeSeasonEvents.Service is this class's EventService instance, which
        /// ApplyInfo installs after saving the tables.
        /// </summary>
        public static bool IsActive => ReferenceEquals(ThemeSeasonEvents.Service, EventService);

        /// <summary>
        /// 大廳進入後請求賽季資訊與劇情列表。
        /// </summary>
        public static void RequestOnLobbyEnter()
        {
            Singleton<ClientSend>.Inst.SeasonactivityInfo(SourceLobbyEnter);
            Singleton<ClientSend>.Inst.SeasonactivityStoryList();
        }

        /// <summary>按 ID 查賽季是否可領</summary>
        public static bool IsSeasonClaimable(int seasonId)
        {
            return SeasonClaimable.Contains(seasonId);
        }

        /// <summary>按 ID 查活動是否有可領</summary>
        public static bool IsEventClaimable(int eventId)
        {
            return EventClaimable.Contains(eventId);
        }

        /// <summary>
        /// 重新取得可領狀態，回包後呼叫 callback。
        /// </summary>
        public static void RefreshClaimable(Action callback)
        {
            // Each call queues its callback and sends a red-dot request; several calls before a
            // reply send several requests, and the first reply runs every queued callback.
            ClaimableLoading.Add(callback);
            Singleton<ClientSend>.Inst.SeasonactivityInfo(SourceRedDot);
        }

        /// <summary>呼叫方的例外不影響其餘回呼。</summary>
        public static void SafeInvoke(Action callback)
        {
            try
            {
                // A null callback is skipped.
                callback?.Invoke();
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        /// <summary>換帳號清掉上一個人的領取狀態。</summary>
        public static void ResetClaimable()
        {
            SeasonClaimable.Clear();
            EventClaimable.Clear();
            PassTicketClaimable.Clear();
            ClaimableLoading.Clear();
        }

        public static void DropPageCallbacks()
        {
            // Drops pending claimable callbacks and the services' callbacks, but keeps the
            // claimable sets.
            ClaimableLoading.Clear();
            EventService.DropCallbacks();
            PlatformService.DropCallbacks();
            ShopService.DropCallbacks();
        }

        public static void OnInfo(JObject data)
        {
            ApplyInfo(data);
            // The list is copied and cleared before invoking, so a callback that calls
            // RefreshClaimable is queued for the next reply instead of running in this loop.
            List<Action> loading = ClaimableLoading.ToList();
            ClaimableLoading.Clear();
            foreach (Action callback in loading)
                SafeInvoke(callback);
        }

        private static void ApplyInfo(JObject data)
        {
            // Error replies and injected QA demo data leave all state untouched; OnInfo still runs
            // the queued callbacks afterwards.
            if (TryGetError(data, out _))
                return;
            if (QA_ThemeSeasonDemoTable.IsInjected)
                return;
            // A missing or non-object field empties the matching set.
            ReadClaimable(data["SeasonClaimable"], SeasonClaimable);
            ReadClaimable(data["EventClaimable"], EventClaimable);
            ReadClaimable(data["PassTicketClaimable"], PassTicketClaimable);
            // Red-dot refreshes stop after the claimable sets are updated.
            if (SourceOf(data) == SourceRedDot)
                return;
            JArray seasonRows = TableRows(data["Seasons"]);
            // When the season list is empty and the table does not come from the spec list, only
            // the clock is synced; tables, services and follow-up requests are skipped.
            if (seasonRows.Count == 0 && !Singleton<SeasonTable>.Inst.IsFromSpecList)
            {
                SeasonTime.SyncPlayerNow(data.Value<long?>("Now") ?? 0);
                return;
            }
            // The first-sync state and the coin target are captured before the clock changes, so
            // RequestSeasonCoinIfChanged can compare before and after.
            bool firstSync = !SeasonTime.HasPlayerNow;
            string coinTargetBefore =
                Singleton<SeasonTable>.Inst.GetCurrentSeasonCoinTargetID(SeasonTime.NowMs());
            SeasonTime.SyncPlayerNow(data.Value<long?>("Now") ?? 0);
            // Tables marked IsFromSpecList keep their data; otherwise the season and event tables
            // are overwritten even with empty rows, unlike tables saved through SaveRows.
            if (!Singleton<SeasonTable>.Inst.IsFromSpecList)
                Singleton<SeasonTable>.Inst.SaveData(Wrap(seasonRows).ToString());
            if (!Singleton<SeasonEventTable>.Inst.IsFromSpecList)
                Singleton<SeasonEventTable>.Inst.SaveData(
                    Wrap(TableRows(data["Events"])).ToString());
            QA_LobbyBgmFake.ReapplyIfOn();
            if (!Singleton<MiniGameLevelTable>.Inst.IsFromSpecList)
                SaveRows(data["MiniGameLevels"], Singleton<MiniGameLevelTable>.Inst.SaveData);
            if (!Singleton<EventMilestoneTable>.Inst.IsFromSpecList)
                SaveRows(data["EventMilestones"], Singleton<EventMilestoneTable>.Inst.SaveData);
            ThemeSeasonEvents.Service = EventService;
            ThemeSeasonPlatform.Service = PlatformService;
            ThemeSeasonShop.Service = ShopService;
            ThemeMiniGameFrame.Service = MiniGameService;
            MiniGameService.RequestList();
            RequestSeasonCoinIfChanged(coinTargetBefore, firstSync);
            // Lobby-entry replies additionally queue the login bonus popup and advance hint,
            // request the current team-vs data, and notify the BGM resolver.
            if (data.Value<string>("s") == SourceLobbyEnter)
            {
                ThemeSeasonLoginBonusPopup.TryQueue();
                EventService.TryQueueAdvanceHint();
                TeamVsCache.RequestCurrent();
                LobbyBgmResolver.NotifyChanged();
            }
        }

        /// <summary>
        /// Only true boolean values whose property names parse as long are kept; for example
        /// {"3":true,"4":false,"x":true} gives {3}.
        /// </summary>
        private static void ReadClaimable(JToken token, HashSet<long> ids)
        {
            ids.Clear();
            if (!(token is JObject obj))
                return;
            foreach (JProperty property in obj.Properties())
            {
                if (property.Value.Type == JTokenType.Boolean && property.Value.Value<bool>()
                    && long.TryParse(property.Name, out long id))
                    ids.Add(id);
            }
        }

        private static void RequestSeasonCoinIfChanged(string coinBefore, bool isFirstSync)
        {
            string coinAfter =
                Singleton<SeasonTable>.Inst.GetCurrentSeasonCoinTargetID(SeasonTime.NowMs());
            // A coin request is sent only when a current target exists and either this is the
            // first clock sync or the target changed.
            if (string.IsNullOrEmpty(coinAfter)
                || (!isFirstSync && coinAfter == coinBefore))
                return;
            RequestSeasonCoin();
        }

        /// <summary>
        /// 索取當前賽季代幣的資訊；無有效期間不打。
        /// </summary>
        public static void RequestSeasonCoin()
        {
            string targetId =
                Singleton<SeasonTable>.Inst.GetCurrentSeasonCoinTargetID(SeasonTime.NowMs());
            if (string.IsNullOrEmpty(targetId))
                return;
            // Requests one ActivityCoin item for the current target, tagged with SourceShop.
            Singleton<ClientSend>.Inst.SelfPrizeType(
            new List<PrizesTypeItemInput>
            {
                new PrizesTypeItemInput { PrizeType = "ActivityCoin", TargetID = targetId }
            }, SourceShop);
        }

        /// <summary>
        /// 依序建立通行證相關畫面後請求通行證資訊。
        /// </summary>
        public static void OpenSeasonPass(int passTicketId)
        {
            // Stores the ticket ID to view before the screens are built; GoPass passes 0 for
            // non-season passes.
            Lobby.PassTicketInfoListComment.ViewPassTicketID = passTicketId;
            WaitingEvent.Trigger(WaitingEventType.StartWaiting);
            // The three clones are chained through callbacks so each starts after the previous one
            // completes; the pass info request goes out last.
            Singleton<LobbyCreate>.Inst.CloneBattlePass(() =>
            {
                Singleton<LobbyCreate>.Inst.ClonePassInstructions(() =>
                {
                    Singleton<LobbyCreate>.Inst.CloneAdvancedRewardsManage(() =>
                    {
                        Singleton<ClientSend>.Inst.PassticketInfo("");
                    });
                });
            });
        }

        /// <summary>回包的來源標記。</summary>
        public static string SourceOf(JObject data)
        {
            return data.Value<string>("s") ?? string.Empty;
        }

        /// <summary>
        /// 回包是否帶錯誤；<c>e</c> 是數值碼，經本地化表換成玩家看得懂的文字。
        /// </summary>
        public static bool TryGetError(JObject data, out string error)
        {
            error = null;
            // A missing "e" counts as 0. True is returned when either a nonzero code or an
            // ErrString is present, but error is set only when the code has a localized text that
            // differs from the code itself, so an ErrString alone gives true with a null error.
            int code = data.Value<int?>("e") ?? 0;
            string errString = data.Value<string>("ErrString");
            if (code == 0 && string.IsNullOrEmpty(errString))
                return false;
            Debug.LogWarning($"[ThemeSeasonNet] {data.Value<string>("t")}|{data.Value<string>("m")}"
                + $" s:{SourceOf(data)} e:{code} ErrString:{errString}");
            if (code != 0)
            {
                string text = MonoSingleton<Localization.LocalizationMGR>.Inst
                    .GetLocalizedString(code.ToString());
                if (!string.IsNullOrEmpty(text) && text != code.ToString())
                    error = text;
            }
            return true;
        }

        /// <summary>回空表時不把既有表清掉。</summary>
        private static void SaveRows(JToken rows, Action<string> save)
        {
            JArray content = TableRows(rows);
            // Skipping the save on empty rows keeps the existing table contents.
            if (content.Count > 0)
                save(Wrap(content).ToString());
        }

        /// <summary>非陣列時回空集合。</summary>
        private static JArray TableRows(JToken rows)
        {
            // Each row is re-keyed through TableKeys; a non-array token yields an empty array.
            JArray result = new JArray();
            if (!(rows is JArray source))
                return result;
            foreach (JToken row in source)
                result.Add(TableKeys(row));
            return result;
        }

        public static JToken TableKeys(JToken row)
        {
            // Non-object rows pass through unchanged; object values are deep-cloned under the keys
            // returned by TableKey.
            if (!(row is JObject obj))
                return row;
            JObject keyed = new JObject();
            foreach (JProperty property in obj.Properties())
                keyed[TableKey(property.Name)] = property.Value.DeepClone();
            return keyed;
        }

        /// <summary>
        /// 每列包一層 <c>Setting</c>：<c>[{"Setting": {列}}, ...]</c>。
        /// </summary>
        private static JArray Wrap(JArray rows)
        {
            JArray wrapped = new JArray();
            // A null input gives an empty array rather than throwing.
            if (rows == null)
                return wrapped;
            foreach (JToken row in rows)
                wrapped.Add(new JObject { ["Setting"] = row });
            return wrapped;
        }
    }
}
