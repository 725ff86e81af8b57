/*
 * Tests check the game's data tables and theme-season logic. One path loads the tables by logging
 * in as a guest. The other path feeds JSON straight into each table's SaveData and checks its
 * lookups, duplicate handling, sorting, warnings and date parsing at UTC+8. The mission states,
 * texts, navigation and claimable red dots are then read from that data. All tests share the
 * singleton tables, TableCheck.Inst and the GameFixture, so a test that reads fresh login data
 * first clears the check list and waits for its marker entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Utility;
using Utility.Localization;
using Xunit;

namespace ProgramTests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another and passes every test the same
    /// GameFixture instance, so the shared singletons are not touched by two tests at once.
    /// </summary>
    [Collection("Game")]
    public class TablesTests
    {
        readonly GameFixture G;
        public TablesTests(GameFixture g) => G = g;

        /// <summary>2026/12/15 00:00 at UTC+8.</summary>
        static readonly long Dec15 = new DateTimeOffset(2026, 12, 15, 0, 0, 0, TimeSpan.FromHours(8)).ToUnixTimeMilliseconds();

        /// <summary>
        /// Returns the text of every message raised while the action runs whose type is not plain
        /// LogType.Log. That covers warnings, errors, asserts and exceptions, so tests can check
        /// what a load complained about.
        /// </summary>
        static List<string> Logs(Action a)
        {
            var logs = new List<string>();
            Action<string, string, LogType> cb = (text, stack, type) => { if (type != LogType.Log) logs.Add(text); };
            Application.logMessageReceived += cb;
            // The handler is removed in finally, so a throwing action cannot leave it subscribed
            // and collecting messages from later tests.
            try { a(); } finally { Application.logMessageReceived -= cb; }
            return logs;
        }

        [Fact]
        public void D1_SpecListAfterLoginFillsEveryTable()
        {
            // Clearing first means only entries from this login are checked, not stale ones from
            // other tests.
            G.Do(() => TableCheck.Inst.CheckTableList.Clear());
            G.LoginAsGuest();
            // Entries read "<table> _ <loaded>", and the EventMilestones entry is used as the sign
            // that the spec-list load has got that far.
            Assert.True(G.RunUntil(() => TableCheck.Inst.CheckTableList.Contains("EventMilestones _ True")));
            G.Do(() =>
            {
                var check = TableCheck.Inst.CheckTableList;
                foreach (var name in new[] { "Item", "ClubSetting", "FightingSetting", "SignInviteSetting", "AccountUpLv", "Achievement", "Board",
                    "ClubUpLvs", "ClubWeekBosses", "DiceMapCells", "DisableLanguage", "GachaExchange", "Icon", "InvitePrizes", "Score", "Signins",
                    "SkillPerformance", "Skill", "Rank", "PassTickets", "MiniGameLevels", "Seasons", "SeasonEvents", "SeasonMissions" })
                    Assert.Contains(name + " _ True", check);
                // One lookup per table catches a table that reports True but holds no usable rows.
                Assert.Equal(2, ScoreTable.Inst.FindDataByScore(1500).SCORE_ID);
                Assert.Equal("901", SeasonTable.GetSeasonCoinTargetID(SeasonTable.Inst.FindByID(9)));
                Assert.Equal(9, SeasonTable.Inst.GetCurrent(Dec15).SEASON_ID);
                // Season 9 is current and its coin target is "901", so the coin "900" already
                // counts as expired at Dec15.
                Assert.True(SeasonTable.Inst.IsExpiredSeasonCoin("ActivityCoin", "900", Dec15));
                Assert.Equal("ATK+", SkillTable.Inst.FindMarkByIDLevel(1001, 2));
                Assert.Equal(3, ClubSettingTable.Inst.Setting.KING_TARGET_LV);
                Assert.Equal(300, ClubSettingTable.Inst.Setting.CLUB_CREATE_COST);
                Assert.False(ClubSettingTable.Inst.IsServerProvided("CLUB_CREATE_COST"));
                Assert.Equal(3, ClubUpLvTable.Inst.GetLevelByExp(600));
                Assert.Equal(60, FightingSettingTable.Inst.GetRankDropRate(2)[0]);
                Assert.Equal(2, EventMilestoneTable.Inst.GetSources(90103).Count);
                Assert.True(DisableLanguageTable.Inst.ContainsWord("BADWORD"));
                Assert.True(SeasonTable.Inst.IsFromSpecList);
                // flat-row tables and the scene list
                Assert.Equal(new[] { 1001, 1002, 1003 }, CharacterTable.Inst.FindDataByID(100001).CHARACTERS_SKINS);
                Assert.Equal(new[] { "Rule_1001_1" }, SceneTable.Inst.GetRules(1001));
            });
        }

        [Fact]
        public void D2_EmptyInputKeepsOldData_DuplicatesAndSorting()
        {
            G.Do(() =>
            {
                // The second band has SCORE_END -1 and covers 500, so the later lookup shows
                // whether the old rows survived the empty input.
                ScoreTable.Inst.SaveData("[{\"Setting\":{\"SCORE_ID\":1,\"SCORE_START\":0,\"SCORE_END\":100}},{\"Setting\":{\"SCORE_ID\":2,\"SCORE_START\":100,\"SCORE_END\":-1}}]");
                // Empty input logs "Score _ False" but leaves the two bands in place.
                ScoreTable.Inst.SaveData("");
                Assert.Equal("Score _ False", TableCheck.Inst.CheckTableList.Last());
                Assert.Equal(2, ScoreTable.Inst.FindDataByScore(500).SCORE_ID);

                // Both rows use BOARD_ID 4. The later row wins, and a BOARD_PRIORITY of 0 comes
                // back as a Priority of 500.
                BoardTable.Inst.SaveData("[{\"Setting\":{\"BOARD_ID\":4,\"BOARD_EFFECT\":\"a\"}},{\"Setting\":{\"BOARD_ID\":4,\"BOARD_EFFECT\":\"b\",\"BOARD_PRIORITY\":0}}]");
                Assert.Equal("b", BoardTable.Inst.FindDataByID(4).BOARD_EFFECT);
                Assert.Equal(500, BoardTable.Inst.FindDataByID(4).Priority);

                // The row with ID 2 has no Setting and is left out. The rest come back ordered by
                // ACHIEVEMENT_SORT_ORDER, so 3 (order 1) comes before 1 (order 3).
                AchievementTable.Inst.SaveData("[{\"ID\":1,\"Setting\":{\"ACHIEVEMENT_ID\":1,\"ACHIEVEMENT_SORT_ORDER\":3}},{\"ID\":2},{\"ID\":3,\"Setting\":{\"ACHIEVEMENT_ID\":3,\"ACHIEVEMENT_SORT_ORDER\":1}}]");
                Assert.Equal(new[] { 3, 1 }, AchievementTable.Inst.GetAllData().Select(a => a.ACHIEVEMENT_ID));

                // Mission 6 has an empty SORT_ORDER and PARENT_MISSION_ID 5. This makes 5 a Card
                // and 6 a Route, and GetByEvent(1) returns only one of the two.
                SeasonMissionTable.Inst.SaveData("[{\"Setting\":{\"EVENT_MISSION_ID\":5,\"EVENT_ID\":1,\"SORT_ORDER\":2}},{\"Setting\":{\"EVENT_MISSION_ID\":6,\"EVENT_ID\":1,\"SORT_ORDER\":\"\",\"PARENT_MISSION_ID\":5}}]");
                var card = SeasonMissionTable.Inst.FindByID(5);
                Assert.Equal(SeasonMissionKind.Card, SeasonMissionTable.Inst.GetKind(card));
                Assert.Equal(SeasonMissionKind.Route, SeasonMissionTable.Inst.GetKind(SeasonMissionTable.Inst.FindByID(6)));
                Assert.Single(SeasonMissionTable.Inst.GetByEvent(1));
            });
        }

        [Fact]
        public void D2_VerifyWarnsAboutBadRows()
        {
            // Level 1 then level 3 is a gap. A first level with EXP_TOTAL 10 is not 0, and 5 after
            // 10 goes backwards, so each rule logs its own warning.
            var logs = G.Do(() => Logs(() => ClubUpLvTable.Inst.SaveData(
                "[{\"Setting\":{\"CLUB_LEVEL\":1,\"EXP_TOTAL\":10}},{\"Setting\":{\"CLUB_LEVEL\":3,\"EXP_TOTAL\":5}}]")));
            Assert.Contains(logs, l => l.Contains("等級不連號"));
            Assert.Contains(logs, l => l.Contains("應為 0"));
            Assert.Contains(logs, l => l.Contains("EXP_TOTAL 倒退"));
            // Malformed JSON must log a message that names the table.
            var bad = G.Do(() => Logs(() => IconTable.Inst.SaveData("{not json")));
            Assert.Contains(bad, l => l.Contains("Icon"));
        }

        [Fact]
        public void D17_SeasonDatesAreReadAtUtcPlus8()
        {
            // A date with no time is read as midnight at UTC+8, which matches Dec15 exactly.
            Assert.True(SeasonTime.TryParseMs("2026/12/15", out var ms));
            Assert.Equal(Dec15, ms);
            // "8:30" adds 8.5 hours, that is 30,600,000 ms.
            Assert.True(SeasonTime.TryParseMs("2026-12-15 8:30", out ms));
            Assert.Equal(Dec15 + 8.5 * 3600_000, ms);
            // A bare number is taken as Unix milliseconds unchanged.
            Assert.True(SeasonTime.TryParseMs("1700000000000", out ms));
            Assert.Equal(1700000000000, ms);
            Assert.False(SeasonTime.TryParseMs("15 Dec 2026", out _));
            // 23:30 UTC on the 14th is already the 15th at UTC+8
            Assert.Equal(new DateTime(2026, 12, 15), SeasonTime.DateOf(Dec15 + 7 * 3600_000 + 1800_000));
            // One millisecond before midnight at UTC+8 still falls on the previous day.
            Assert.Equal(new DateTime(2026, 12, 14), SeasonTime.DateOf(Dec15 - 1));
            // The season opens at START_TIME inclusive: closed at Dec15 - 1 and open at Dec15.
            G.Do(() => RankTable.Inst.SaveData("[{\"Setting\":{\"SEASON_ID\":1,\"START_TIME\":\"2026/12/15\",\"END_TIME\":0}}]"));
            Assert.False(RankTable.Inst.IsSeasonOpen(1, Dec15 - 1));
            Assert.True(RankTable.Inst.IsSeasonOpen(1, Dec15));
        }

        [Fact]
        public void D24_MissionStatesAndTexts_MilestoneSourceTexts()
        {
            G.Do(() => TableCheck.Inst.CheckTableList.Clear());
            G.LoginAsGuest();
            Assert.True(G.RunUntil(() => TableCheck.Inst.CheckTableList.Contains("EventMilestones _ True")));
            // The current language is saved so the finally block can restore it for later tests.
            int language = LocalConfig.Inst.GetData().Language;
            // dec1 is 14 days before Dec15 and jan1 is 17 days after it, giving a time inside and
            // one after the event window.
            long dec1 = Dec15 - 14 * 86400_000L, jan1 = Dec15 + 17 * 86400_000L;
            G.Do(() =>
            {
                // The expected texts below are the strings of language 2, so both the config and
                // the active locale are switched.
                LocalConfig.Inst.UpdateConfig(c => c.Language = 2);
                LocalizationMGR.Inst.ApplySavedLocaleEarly(2);
                try
                {
                    SeasonMissionClass Row(int id) => SeasonMissionTable.Inst.FindByID(id);
                    var reply = new ThemeSeasonEventReply();
                    // Mission 1 has progress 1, and mission 2 has used one of its daily
                    // completions.
                    reply.Missions[1] = new SeasonMissionProgress { Progress = 1 };
                    reply.Missions[2] = new SeasonMissionProgress { TodayCount = 1 };
                    // Joins state, progress text and daily text with spaces, so an empty text
                    // leaves a trailing space. A null p falls back to the progress held in the
                    // reply.
                    string Shown(int id, long now, bool member = true, SeasonMissionProgress p = null)
                    {
                        p = p ?? ThemeSeasonEvents.GetProgress(reply, id);
                        var state = ThemeSeasonEvents.Evaluate(Row(id), p, member, now);
                        return state + " " + ThemeSeasonEvents.ProgressText(Row(id), p, state) + " " + ThemeSeasonEvents.DailyText(Row(id), p, state);
                    }
                    Assert.Equal("InProgress 1/3 ", Shown(1, Dec15));
                    // Progress 5 against a target of 3 is shown capped as 3/3.
                    Assert.Equal("Claimable 3/3 ", Shown(1, Dec15, p: new SeasonMissionProgress { Progress = 5 }));
                    // Once the event is over, the state text comes first and the progress uses a
                    // full-width slash.
                    Assert.Equal("Ended 活動已結束 1／3 ", Shown(1, jan1));
                    // club only: the lock comes before the daily limit; a claimed mission is claimed whatever else holds
                    Assert.Equal("ClubLocked 社員限定 ", Shown(2, Dec15, member: false));
                    // TodayCount 1 reaches a daily limit of 1, so the mission is full for today
                    // even though it is not done.
                    Assert.Equal("DailyFull 0/1 今日已達上限", Shown(2, Dec15));
                    Assert.Equal("Claimed 已領取 ", Shown(2, Dec15, member: false, p: new SeasonMissionProgress { Progress = 1, Claimed = true }));
                    // login days: day 1 is missed on the 15th unless reached; day 2 is not yet open on the 1st
                    Assert.Equal("Missed 已錯過 ", Shown(3, Dec15));
                    Assert.Equal("Claimable 1/1 ", Shown(3, Dec15, p: new SeasonMissionProgress { Progress = 1 }));
                    // Login day 2 is not yet reachable on the 1st, so it shows which day it opens.
                    Assert.Equal("NotYet 第 2 天 ", Shown(4, dec1));
                    Assert.Equal("Gold x500, 通行證經驗 +50", ThemeSeasonEvents.RewardText(Row(4)));
                    Assert.Equal("禮包 62001×1", ThemeSeasonEvents.RewardText(Row(2)));
                    Assert.Equal("完成 3 場戰鬥", ThemeSeasonEvents.MissionName(Row(1)));
                    Assert.Equal("雪地特訓", ThemeSeasonEvents.EventName(SeasonEventTable.Inst.FindByID(90101)));
                    // Dec15 is day 15 of an event running from 12/1, counting 12/1 as day 1.
                    Assert.Equal("Day 15 | 12/1 - 12/31", ThemeSeasonEvents.PeriodText(90101, Dec15));
                    // the club milestone's point sources
                    var sources = EventMilestoneTable.Inst.GetSources(90103);
                    Assert.Equal(new[] { "Valid Battle", "Weekly Boss Challenge" }, sources.Select(x => ThemeSeasonEvents.SourceConditionName(x.Condition)));
                    // The first source has no parameter and gives an empty string. The second
                    // shows its damage threshold with digit grouping.
                    Assert.Equal(new[] { "", " (Damage > 1,500,000)" }, sources.Select(x => ThemeSeasonEvents.SourceParamText(x.Condition, x.Param)));
                    Assert.Equal(" (B or above)", ThemeSeasonEvents.SourceParamText(Row(2).CONDITION, Row(2).CONDITION_PARAM));
                }
                finally
                {
                    // Restored in finally, so a failed assertion cannot leave the language changed
                    // for other tests.
                    LocalConfig.Inst.UpdateConfig(c => c.Language = language);
                    LocalizationMGR.Inst.ApplySavedLocaleEarly(language);
                }
            });
        }

        [Fact]
        public void D25_NavigationAvailabilityAndJump()
        {
            G.Do(() =>
            {
                // Pass 7 runs across Dec15 and pass 5 ended long before, so only "Pass:7" is open.
                PassTicketsTable.Inst.SaveData("[{\"Setting\":{\"PASS_TICKET_ID\":7,\"SEASON_ID\":9,\"START_TIME\":\"2026/12/1\",\"END_TIME\":\"2027/3/1\"}},{\"Setting\":{\"PASS_TICKET_ID\":5,\"START_TIME\":\"2026/1/1\",\"END_TIME\":\"2026/2/1\"}}]");
                Assert.True(ThemeSeasonNavigation.IsOpen("Pass:7", Dec15));
                Assert.False(ThemeSeasonNavigation.IsOpen("Pass:5", Dec15));
                // A bare "Pass" with no ticket id is not open, "Battle" needs no data, and an
                // unknown key is closed.
                Assert.False(ThemeSeasonNavigation.IsOpen("Pass", Dec15));
                Assert.True(ThemeSeasonNavigation.IsOpen("Battle", Dec15));
                Assert.False(ThemeSeasonNavigation.IsOpen("Nowhere", Dec15));

                // Go checks availability against the player's synced time, so that time is set to
                // Dec15 first.
                SeasonTime.SyncPlayerNow(Dec15);
                int left = 0;
                // left counts calls to the leave callback. A closed target returns false and never
                // calls it.
                Assert.False(ThemeSeasonNavigation.Go("Pass:5", () => left++, null));
                Assert.Equal(0, left);
                Assert.True(ThemeSeasonNavigation.Go("Pass:7", () => left++, null));
                Assert.Equal(1, left);
                // Jumping to a pass also records which ticket the pass view should show.
                Assert.Equal(7, Lobby.PassTicketInfoListComment.ViewPassTicketID);
                Assert.True(ThemeSeasonNavigation.Go("Season_Event:12345", () => left++, null));
                Assert.True(LobbyServiceLocator.Inst.TryGetService(out CanvasThemeSeasonHome home) && home.IsShow);
                // An unknown key returns false without leaving, so the count stays at 2 from the
                // two successful jumps.
                Assert.False(ThemeSeasonNavigation.Go("Unknown_Key", () => left++, null));
                Assert.Equal(2, left);
                Assert.True(ThemeSeasonNavigation.TryGetAcquireReturnTarget("Club_RaceShop", out var target));
                // The key resolves, but to LobbyTarget.None.
                Assert.Equal(LobbyTarget.None, target);
            });
        }

        [Fact]
        public void D26_ClaimableRedDotsFromTheServer()
        {
            // On the server side, missions 3 and 4 are already claimed for this guest, and the
            // server clock is pinned to Dec15. The finally block unpins it so other tests see the
            // real clock.
            GameServer.ActivityOf(G.LoginAsGuest()).ClaimedMissions.UnionWith(new[] { 3, 4 });
            GameServer.ClockMs = Dec15;
            try
            {
                bool called = false;
                G.Do(() => ThemeSeasonNet.RefreshClaimable(() => called = true));
                // RefreshClaimable answers later, so the test waits until the callback has run.
                Assert.True(G.RunUntil(() => called));
                Assert.True(ThemeSeasonNet.IsEventClaimable(90101));
                Assert.False(ThemeSeasonNet.IsEventClaimable(90102));
                Assert.False(ThemeSeasonNet.IsEventClaimable(90104));
                Assert.True(ThemeSeasonNet.IsSeasonClaimable(9));
                Assert.True(ThemeSeasonNet.IsPassTicketClaimable(7));
            }
            finally
            {
                GameServer.ClockMs = null;
            }
        }

        [Fact]
        public void D26_InfoReplyRules()
        {
            G.Do(() =>
            {
                bool called = false;
                ThemeSeasonNet.RefreshClaimable(() => called = true);
                // The reply is fed in by hand. Its keys are event ids, and it runs the callback
                // queued just before.
                ThemeSeasonNet.OnInfo(JObject.Parse("{\"s\":\"ThemeSeasonRedDot\",\"EventClaimable\":{\"12\":true,\"13\":false,\"x\":true}}"));
                Assert.True(called);
                Assert.True(ThemeSeasonNet.IsEventClaimable(12));
                Assert.False(ThemeSeasonNet.IsEventClaimable(13));

                // an error reply changes nothing but still runs the queued callbacks
                called = false;
                ThemeSeasonNet.RefreshClaimable(() => called = true);
                // A reply with "e" set changes no flags.
                ThemeSeasonNet.OnInfo(JObject.Parse("{\"e\":5,\"EventClaimable\":{}}"));
                Assert.True(called);
                Assert.True(ThemeSeasonNet.IsEventClaimable(12));

                // server field names become table keys; tables not from the spec list are saved
                SeasonTable.Inst.SaveData("");
                MiniGameLevelTable.Inst.SaveData("");
                SeasonEventTable.Inst.SaveData("");
                ThemeSeasonNet.OnInfo(JObject.Parse("{\"s\":\"LobbyEnter\",\"Now\":" + Dec15 + ",\"Seasons\":[{\"SeasonID\":21,\"StartTime\":\"2026/12/1\",\"EndTime\":\"2027/3/1\",\"SeasonCoin\":\"冬季賽代幣\"}],"
                    + "\"Events\":[{\"EventID\":2100,\"SeasonID\":21,\"TemplateType\":\"SEASON\"}],\"MiniGameLevels\":[{\"MiniGameLevelID\":31,\"Remark\":\"x\"}]}"));
                Assert.Equal(21, SeasonTable.Inst.GetCurrent(Dec15).SEASON_ID);
                Assert.NotNull(SeasonEventTable.Inst.FindByID(2100));
                Assert.NotNull(MiniGameLevelTable.Inst.FindByID(31));
                // The reply makes season 21 current at Dec15, and IsActive is expected true after
                // it.
                Assert.True(ThemeSeasonNet.IsActive);
            });
        }
    }
}
