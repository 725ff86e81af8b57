/*
 * Turns a navigation string of the form "Key" or "Key:Number" into a Lobby jump. ParseKey splits
 * every input into a trimmed key and an integer parameter. CanGo and IsOpen classify a key or
 * check whether it is available now, Go performs the jump, and TryGetAcquireReturnTarget maps a
 * key to the lobby tab to return to after claiming. Legacy keys pass through IsEntryUnlocked and
 * GoLegacy, while season and source keys dispatch to small helpers that first check tables or
 * cached data against the current time. Before a jump opens its destination, the caller's leave
 * action runs through Leave, which raises IsLeaving only while that action runs.
 */
using System;
using Lobby;
using UnityEngine;
using Utility.Singleton;

namespace Utility
{
    /// <summary>
    /// 熱血賽季：NAVIGATION_INTERFACE 字串鍵 → Lobby 跳轉
    /// </summary>
    public static class ThemeSeasonNavigation
    {
        /// <summary>
        /// Separates the key from its numeric parameter; for example "Pass:12" gives key "Pass" and
        /// parameter 12.
        /// </summary>
        private const char PARAM_SEPARATOR = ':';
        /// <summary>
        /// Set only while Leave is invoking a caller's leave action; GoEvent's close callback reads
        /// it so the season home is not reopened while a leave is in progress.
        /// </summary>
        public static bool IsLeaving { get; private set; }

        /// <summary>
        /// Checks only that the key belongs to one of the three known groups; the parameter and
        /// open state are ignored, so "Pass:0" still returns true.
        /// </summary>
        public static bool CanGo(string navigation)
        {
            ParseKey(navigation, out string key, out _);
            return IsSeasonKey(key) || IsLegacyKey(key) || IsSourceKey(key);
        }

        /// <summary>
        /// Keys whose availability depends on a parameter or on player data are checked against
        /// nowMs or the cache; every other known key counts as open, and unknown keys as closed.
        /// </summary>
        public static bool IsOpen(string navigation, long nowMs)
        {
            ParseKey(navigation, out string key, out int param);
            switch (key)
            {
                case "Season_Event":
                    // A missing or non-numeric parameter arrives here as ID 0.
                    SeasonEventClass seasonEvent = Singleton<SeasonEventTable>.Inst.FindByID(param);
                    return seasonEvent != null && seasonEvent.IsOpen(nowMs);
                case "Rank_Season":
                    return IsRankSeasonOpen(param, nowMs);
                case "Pass":
                    return FindOpenPass(param, nowMs) != null;
                case "Invite":
                    return IsInviteOpen();
                case "Newbie_Camp":
                    return IsNewbieCampOpen();
                default:
                    return IsSeasonKey(key) || IsLegacyKey(key) || IsSourceKey(key);
            }
        }

        /// <summary>
        /// Returns true when a jump was started and false when it was refused; when a jump
        /// proceeds, leave runs before the destination opens, and toast is only forwarded to event
        /// navigation.
        /// </summary>
        public static bool Go(string navigation, Action leave, Action<string> toast)
        {
            ParseKey(navigation, out string key, out int param);
            // Legacy keys must pass the entry-unlock gate first; a locked entry returns false
            // without running leave.
            if (IsLegacyKey(key))
            {
                if (!IsEntryUnlocked(key))
                    return false;
                Leave(leave);
                GoLegacy(key);
                return true;
            }

            switch (key)
            {
                case "Season_Home":
                    Leave(leave);
                    CanvasThemeSeasonHome.Open(null);
                    return true;
                case "Season_Event":
                    return GoEvent(param, leave, toast);
                case "Club_DayBoss":
                    Leave(leave);
                    OpenClub(isDayBoss: true, isWeekBoss: false, isDispatch: false);
                    return true;
                case "Club_WeekBoss":
                    Leave(leave);
                    OpenClub(isDayBoss: false, isWeekBoss: true, isDispatch: false);
                    return true;
                case "Club_Dispatch":
                    Leave(leave);
                    OpenClub(isDayBoss: false, isWeekBoss: false, isDispatch: true);
                    return true;
                case "Rank_Season":
                    return GoRankSeason(param, leave);
                case "Pass":
                    return GoPass(param, leave);
                case "Club_RaceShop":
                    Leave(leave);
                    OpenRaceShop();
                    return true;
                case "Invite":
                    return GoInvite(leave);
                case "Newbie_Camp":
                    return GoNewbieCamp(leave);
                default:
                    // Unknown keys land here, including null or empty input, which ParseKey turns
                    // into an empty key.
                    Debug.LogWarning($"[ThemeSeasonNavigation] 不認得的 NAVIGATION_INTERFACE：{navigation}");
                    return false;
            }
        }

        /// <summary>
        /// 領取後需切回的對應分頁。
        /// 回傳 false 表示原畫面自己會接手，呼叫端不用補切。
        /// </summary>
        public static bool TryGetAcquireReturnTarget(string navigation, out LobbyTarget destination)
        {
            ParseKey(navigation, out string key, out _);
            switch (key)
            {
                case "Invite":
                    destination = LobbyTarget.Friend;
                    return true;
                case "Newbie_Camp":
                    destination = LobbyTarget.Tiro;
                    return true;
                case "Pass":
                    destination = LobbyTarget.BattlePass;
                    return true;
                case "Club_RaceShop":
                    // The race shop returns to the club tab only when the player has a club
                    // (MyClubID > 0); without one the destination is None, yet the method still
                    // returns true.
                    destination = SocietiesDefine.MyClubID > 0 ? LobbyTarget.Societies : LobbyTarget.None;
                    return true;
                case "Shop":
                    destination = LobbyTarget.Shop;
                    return true;
                default:
                    destination = LobbyTarget.None;
                    return false;
            }
        }

        /// <summary>沒有公會時引導加入</summary>
        public static void GoJoinClub(Action leave)
        {
            Leave(leave);
            SocietiesEntry.OpenInit();
        }

        /// <summary>
        /// Only Gacha, Shop, the two character keys and Pass are gated; any other key is reported
        /// as unlocked.
        /// </summary>
        public static bool IsEntryUnlocked(string key)
        {
            LobbyTarget target;
            switch (key)
            {
                case "Gacha": target = LobbyTarget.Gacha; break;
                case "Shop": target = LobbyTarget.Shop; break;
                case "Char_List":
                case "Char_Skill": target = LobbyTarget.Character; break;
                case "Pass": target = LobbyTarget.BattlePass; break;
                default: return true;
            }
            CanvasLobby lobby = MonoSingleton<LobbyServiceLocator>.Inst.GetService<CanvasLobby>();
            // With no CanvasLobby service registered, the entry also counts as unlocked.
            return lobby == null || lobby.CheckEntryUnlocked(target);
        }

        public static void GoLegacy(string key)
        {
            // StartWaiting is raised for every key; Char_List, Char_Skill and Gacha end it in
            // their creation callback, Battle and unknown keys end it immediately, and Main_Map
            // and Shop do not end it here.
            WaitingEvent.Trigger(WaitingEventType.StartWaiting);
            switch (key)
            {
                case "Main_Map":
                    Singleton<UICreationService>.Inst.OpenMainStory(() =>
                    {
                        MainStoryEvent.Trigger(MainStoryEventType.ShowMainStory);
                    });
                    break;
                case "Shop":
                    Singleton<UICreationService>.Inst.OpenStore();
                    break;
                case "Char_List":
                    Singleton<UICreationService>.Inst.OpenCharacter(() =>
                    {
                        WaitingEvent.Trigger(WaitingEventType.EndWaiting);
                        // Character and skin lists are pushed from cached data before the lobby
                        // switches to the Character tab.
                        LobbyCharacterEvent.Trigger(LobbyCharacterEventType.SetCharacterList, 0, 0, Singleton<CacheData>.Inst.CharacterListInfo);
                        LobbyCharacterEvent.Trigger(LobbyCharacterEventType.SetSkinListInfo, 0, 0, null, null, Singleton<CacheData>.Inst.SkinListInfo);
                        LobbyEvent.Trigger(LobbyEventType.GoTo, LobbyTarget.Character);
                    });
                    break;
                case "Battle":
                    // Battle opens nothing; it only closes the waiting indicator again.
                    WaitingEvent.Trigger(WaitingEventType.EndWaiting);
                    break;
                case "Char_Skill":
                    Singleton<UICreationService>.Inst.OpenCharacter(() =>
                    {
                        WaitingEvent.Trigger(WaitingEventType.EndWaiting);
                        LobbyCharacterEvent.Trigger(LobbyCharacterEventType.SetCharacterList, 0, 0, Singleton<CacheData>.Inst.CharacterListInfo);
                        LobbyCharacterEvent.Trigger(LobbyCharacterEventType.SetSkinListInfo, 0, 0, null, null, Singleton<CacheData>.Inst.SkinListInfo);
                        LobbyEvent.Trigger(LobbyEventType.GoTo, LobbyTarget.Character);
                        // After the same steps as Char_List, the bottom bar is hidden and the
                        // skill view opens for the current fight character ID.
                        LobbyEvent.Trigger(LobbyEventType.HideLobbyBottom);
                        StudentSkillEvent.Trigger(
                            StudentSkillEventType.Open,
                            Singleton<UserEditorHandler>.Inst.FightCharacterID);
                    });
                    break;
                case "Gacha":
                    Singleton<UICreationService>.Inst.OpenGacha(() =>
                    {
                        WaitingEvent.Trigger(WaitingEventType.EndWaiting);
                    });
                    break;
                default:
                    WaitingEvent.Trigger(WaitingEventType.EndWaiting);
                    break;
            }
        }

        /// <summary>
        /// Keys that open season screens or club shortcuts directly in Go.
        /// </summary>
        private static bool IsSeasonKey(string key)
        {
            return key == "Season_Home" || key == "Season_Event"
                || key == "Club_DayBoss" || key == "Club_WeekBoss"
                || key == "Club_Dispatch";
        }

        /// <summary>
        /// Keys that each have their own availability handling in Go.
        /// </summary>
        private static bool IsSourceKey(string key)
        {
            return key == "Rank_Season" || key == "Pass"
                || key == "Club_RaceShop" || key == "Invite"
                || key == "Newbie_Camp";
        }

        /// <summary>
        /// Keys routed through GoLegacy after the unlock check; "Shop" is also gated in
        /// IsEntryUnlocked.
        /// </summary>
        private static bool IsLegacyKey(string key)
        {
            return key == "Main_Map" || key == "Char_List"
                || key == "Gacha" || key == "Battle"
                || key == "Char_Skill" || key == "Shop";
        }

        /// <summary>
        /// Null or empty input gives key "" and parameter 0. Otherwise the input is trimmed, split
        /// at the first ':', and both sides are trimmed again; a non-numeric parameter leaves 0
        /// because TryParse writes 0 on failure. Example: " Season_Event : 7 " gives "Season_Event"
        /// and 7, "Pass:abc" gives "Pass" and 0, and "A:1:2" gives "A" and 0.
        /// </summary>
        private static void ParseKey(string navigation, out string key, out int param)
        {
            param = 0;
            key = string.IsNullOrEmpty(navigation) ? string.Empty : navigation.Trim();
            int separator = key.IndexOf(PARAM_SEPARATOR);
            if (separator < 0)
                return;
            int.TryParse(key.Substring(separator + 1).Trim(), out param);
            key = key.Substring(0, separator).Trim();
        }

        private static void Leave(Action leave)
        {
            // The flag brackets the callback so code triggered synchronously inside it can tell
            // that a leave is in progress.
            IsLeaving = true;
            leave?.Invoke();
            IsLeaving = false;
        }

        /// <summary>
        /// A missing or closed event sends the player to the season home instead and still returns
        /// true. If the platform does not support the event, OpenEvent is called without leaving
        /// and without a close callback, and false is returned.
        /// </summary>
        private static bool GoEvent(int eventId, Action leave, Action<string> toast)
        {
            SeasonEventClass seasonEvent = Singleton<SeasonEventTable>.Inst.FindByID(eventId);
            if (seasonEvent == null || !seasonEvent.IsOpen(SeasonTime.NowMs()))
            {
                Leave(leave);
                CanvasThemeSeasonHome.Open(null);
                return true;
            }
            if (!ThemeSeasonPlatform.IsEventSupported(seasonEvent))
            {
                ThemeSeasonPlatform.OpenEvent(seasonEvent, null, toast);
                return false;
            }
            Leave(leave);
            // The close callback reopens the season home unless a leave is in progress at that
            // moment.
            ThemeSeasonPlatform.OpenEvent(seasonEvent, () =>
            {
                if (!IsLeaving)
                    CanvasThemeSeasonHome.Open(null);
            }, toast);
            return true;
        }

        private static bool IsRankSeasonOpen(int seasonId, long nowMs)
        {
            // Non-positive season IDs are rejected before the table lookup.
            return seasonId > 0 && Singleton<RankTable>.Inst.IsSeasonOpen(seasonId, nowMs);
        }

        /// <summary>
        /// Returns the ticket only when the ID is positive, the row exists and nowMs lies within
        /// its period; otherwise returns null.
        /// </summary>
        private static PassTicketConf FindOpenPass(int passTicketId, long nowMs)
        {
            if (passTicketId <= 0)
                return null;
            PassTicketConf ticket = Singleton<PassTicketsTable>.Inst.FindDataByID(passTicketId);
            return ticket != null && ticket.IsInPeriod(nowMs) ? ticket : null;
        }

        /// <summary>
        /// Only checks that the season is open and runs leave; no screen is opened here.
        /// </summary>
        private static bool GoRankSeason(int seasonId, Action leave)
        {
            if (!IsRankSeasonOpen(seasonId, SeasonTime.NowMs()))
                return false;
            Leave(leave);
            return true;
        }

        private static bool GoPass(int passTicketId, Action leave)
        {
            PassTicketConf ticket = FindOpenPass(passTicketId, SeasonTime.NowMs());
            if (ticket == null)
                return false;
            // Non-season passes also need the Pass lobby entry unlocked; season passes skip this
            // check.
            if (!ticket.IsSeasonPass && !IsEntryUnlocked("Pass"))
                return false;
            Leave(leave);
            // Season passes open with their own ID, and other passes with 0.
            ThemeSeasonNet.OpenSeasonPass(ticket.IsSeasonPass ? passTicketId : 0);
            return true;
        }

        private static bool IsInviteOpen()
        {
            // Requires the friend entry to be unlocked, cached invite info to exist, and its
            // Enable flag to be set.
            return Lobby.CanvasLobby.IsFriendEntryUnlocked()
                && Singleton<CacheData>.Inst.InviteInfo != null
                && Singleton<CacheData>.Inst.InviteInfo.Enable;
        }

        private static bool IsNewbieCampOpen()
        {
            // Open while the pre-condition info has NewbieTraining set (absent info counts as
            // false) and the tutorial is not finished.
            return (Singleton<CacheData>.Inst.SystemConditionInfo_Before?.NewbieTraining ?? false)
                && !Singleton<CacheData>.Inst.IsTiroFinish;
        }

        private static bool GoInvite(Action leave)
        {
            // A CanvasLobby service is also needed to open the invite; without one nothing runs
            // and false is returned.
            if (!IsInviteOpen()
                || !MonoSingleton<LobbyServiceLocator>.Inst.TryGetService(out CanvasLobby lobby))
                return false;
            Leave(leave);
            lobby.OpenFriendInvite();
            return true;
        }

        private static bool GoNewbieCamp(Action leave)
        {
            if (!IsNewbieCampOpen())
                return false;
            Leave(leave);
            WaitingEvent.Trigger(WaitingEventType.StartWaiting);
            // The Tiro frame is cloned asynchronously after leave, and true is returned before the
            // clone completes.
            Singleton<LobbyCreate>.Inst.CloneTiroFrame(() =>
            {
                WaitingEvent.Trigger(WaitingEventType.EndWaiting);
                // If no CanvasTiroFrame is registered after cloning, the pending skin-acquire
                // return to Tiro is abandoned instead of showing the canvas.
                if (!MonoSingleton<LobbyServiceLocator>.Inst.TryGetService(out CanvasTiroFrame tiro))
                {
                    Singleton<CacheData>.Inst.AbandonSkinAcquireReturn(LobbyTarget.Tiro);
                    return;
                }
                TiroEvent.Trigger(TiroEventType.ShowCanvas);
            });
            return true;
        }

        private static void OpenRaceShop()
        {
            // The societies entry always opens; the race shop opens on top of it only for club
            // members.
            SocietiesEntry.Open();
            if (SocietiesDefine.MyClubID > 0)
                CanvasSocietiesRaceGroup.OpenRaceShop();
        }

        /// <summary>
        /// Each Go case sets exactly one flag. The return flags are written only when the player
        /// has a club, so a player without one just gets the societies entry.
        /// </summary>
        private static void OpenClub(bool isDayBoss, bool isWeekBoss, bool isDispatch)
        {
            if (SocietiesDefine.MyClubID > 0)
            {
                Singleton<CacheData>.Inst.ReturnToSocietiesDailyBoss = isDayBoss;
                Singleton<CacheData>.Inst.ReturnToSocietiesWeekBoss = isWeekBoss;
                Singleton<CacheData>.Inst.ReturnToSocietiesDispatch = isDispatch;
            }
            SocietiesEntry.Open();
        }
    }
}
