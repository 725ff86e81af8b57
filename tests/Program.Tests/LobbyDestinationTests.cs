/*
 * Checks where the acquire button of an unowned skin leads for each navigation key, and what the
 * lobby does on guest entry. Login gives each test a fresh guest whose server activity is set
 * before its session opens. Acquire pins the clock to Dec15, reseeds the tables and caches, opens
 * character 1's wardrobe, selects skin 102 and taps its button, returning only the tips that tap
 * raised. The destination tests then read the new screen's title or check that the wardrobe
 * stayed. Tests that change the server clock reset it in finally.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Utility;
using Utility.Event;
using Xunit;

namespace ProgramTests
{
    [Collection("Game")]
    public class LobbyDestinationTests : IEventListener<TipEvent>
    {
        readonly GameFixture G;
        /// <summary>
        /// Acquire clears this list before each tap and returns the same instance, so a caller sees
        /// only the tips from its own tap.
        /// </summary>
        readonly List<string> tips = new List<string>();
        public LobbyDestinationTests(GameFixture g) => G = g;
        void IEventListener<TipEvent>.OnEventTrigger(TipEvent e) => tips.Add(e.Content);

        /// <summary>2026/12/15 00:00 at UTC+8: season 9, pass 7, event 90101 open; event 90104 not yet.</summary>
        static readonly long Dec15 = new DateTimeOffset(2026, 12, 15, 0, 0, 0, TimeSpan.FromHours(8)).ToUnixTimeMilliseconds();

        /// <summary>Logs in a guest whose server state is set by setUp before its session opens (system|condition comes before self|info).</summary>
        string Login(Action<GameServer.ActivityAccount> setUp = null)
        {
            // A new id on every call keeps server state apart between tests, because that state is
            // keyed by "guest-" plus the id.
            var id = Guid.NewGuid().ToString("N");
            // Runs before LoginAsGuest, so the activity is already in place when the session's
            // first requests are answered.
            setUp?.Invoke(GameServer.ActivityOf("guest-" + id));
            return G.LoginAsGuest(id);
        }

        /// <summary>
        /// In the wardrobe of character 1, taps the acquire button of its unowned skin 102, whose navigation key is nav;
        /// returns the tips shown.
        /// </summary>
        List<string> Acquire(string nav)
        {
            G.Do(() =>
            {
                // Pins the player clock so that the season, pass and event windows seeded below
                // are judged at Dec15.
                SeasonTime.SyncPlayerNow(Dec15);
                CharacterTable.Inst.SaveData("[{\"CHARACTERS_ID\":1,\"CHARACTERS_SKINS\":[101,102]}]");
                // Only skin 102 carries the navigation key and SOURCE_TIP_ID 8609, so its tap
                // follows nav and, when the key is closed, shows tip 8609.
                SkinTable.Inst.SaveData("[{\"SKIN_ID\":101},{\"SKIN_ID\":102,\"SOURCE_TIP_ID\":8609,\"NAVIGATION_INTERFACE\":\"" + nav + "\"}]");
                RankTable.Inst.SaveData("[{\"Setting\":{\"SEASON_ID\":12,\"START_TIME\":\"2026/12/1\",\"END_TIME\":\"2027/3/1\"}}]");
                PassTicketsTable.Inst.SaveData("[{\"Setting\":{\"PASS_TICKET_ID\":7,\"SEASON_ID\":9,\"START_TIME\":\"2026/12/1\",\"END_TIME\":\"2027/3/1\"}}]");
                // The ticket count is set to -1 and the caches to null, so the wait below passes
                // only after the wardrobe has fetched all three again.
                ItemTool.Inst.SetItem("SkinTicket", "0", -1);
                CacheData.Inst.SkinListInfo = null;
                CacheData.Inst.InviteInfo = null;
                LobbyCharacterEvent.Trigger(LobbyCharacterEventType.SetCharacterSkin, characterID: 1, characterSkin: 101);
                LobbyCharacterEvent.Trigger(LobbyCharacterEventType.ShowSkinSet);
            });
            Assert.True(G.RunUntil(() => CacheData.Inst.SkinListInfo != null && ItemTool.Inst.GetItem("SkinTicket", "0") >= 0 && CacheData.Inst.InviteInfo != null));
            G.Run(0.8f);
            // skin_1 is the second wardrobe entry, the unowned skin 102.
            G.Tap("CanvasSetSkin/Swtich/WardrobeScrollView/Viewport/Content/skin_1");
            // Clearing and subscribing only now keeps tips raised while the wardrobe opened out of
            // the result.
            tips.Clear();
            G.Do(() => EventMGR.Subscribe<TipEvent>(this));
            try
            {
                G.Tap("CanvasSetSkin/Swtich/btn_SetSkin");
                // Waits until CanvasWatting is no longer found, so whatever the tap started has
                // finished before the tips are returned.
                Assert.True(G.RunUntil(() => EngineHost.Find("CanvasWatting") == null));
            }
            finally
            {
                G.Do(() => EventMGR.UnSubscribe<TipEvent>(this));
            }
            return tips;
        }

        bool WardrobeShown() => G.Do(() => EngineHost.Find("CanvasSetSkin/Swtich") != null);

        [Fact]
        public void D25_EachNavigationKeyFromTheWardrobeOpensItsDestination()
        {
            Login();
            var keys = new (string Key, string Screen, string Title)[]
            {
                ("Season_Home", "CanvasThemeSeasonHome", "主題季：9 冬季賽"),
                ("Season_Event:90101", "CanvasThemeSeasonEvent", "活動：90101 雪地特訓（TASK_LIST）"),
                ("Club_DayBoss", "CanvasSocieties", null), ("Club_WeekBoss", "CanvasSocieties", null),
                ("Club_Dispatch", "CanvasSocieties", null), ("Club_RaceShop", "CanvasSocieties", null),
                ("Rank_Season:12", "CanvasLobby", "大廳"), ("Battle", "CanvasLobby", "大廳"),
                ("Pass:7", "CanvasBattlePass", "賽季通行證 7："), ("Invite", "CanvasFriendInvite", null),
                ("Newbie_Camp", "CanvasTiroFrame", "新手營"), ("Main_Map", "CanvasMainStory", "主線劇情"),
                ("Char_List", "CanvasCharacter", null), ("Char_Skill", "CanvasStudentSkill", "學員技能：角色 100001"),
                ("Gacha", "CanvasGacha", "轉蛋"), ("Shop", "CanvasStore", "商城：None"),
            };
            // Each key must raise no tip, open a screen whose title starts with the expected text
            // (any text when the title is null), and hide the wardrobe. Each screen is then closed
            // with its Button_Close.
            foreach (var (key, screen, title) in keys)
            {
                Assert.Empty(Acquire(key));
                var shown = G.Text(screen + "/txt_Title");
                Assert.True(shown != null && (title == null || shown.StartsWith(title)), $"{key}: {shown}");
                Assert.False(WardrobeShown(), key);
                G.Tap(screen + "/Button_Close");
            }
        }

        [Fact]
        public void D25_LockedOrClosedKeysKeepTheWardrobeAndShowTheTip()
        {
            // Turning NewbieTraining and InviteEnabled off on the server closes the Newbie_Camp
            // and Invite keys.
            var account = Login(a => { a.NewbieTraining = false; a.InviteEnabled = false; });
            // Tip 8609 is the SOURCE_TIP_ID seeded for skin 102, which every closed key should
            // show.
            var sourceTip = G.Do(() => Utility.Localization.LocalizationMGR.Inst.GetLocalizedString("8609"));
            // the server's condition and invite info close these keys
            Assert.Equal(new[] { sourceTip }, Acquire("Newbie_Camp"));
            Assert.True(WardrobeShown());
            Assert.Equal(new[] { sourceTip }, Acquire("Invite"));
            Assert.Null(G.Text("CanvasFriendInvite/txt_Title"));
            // an event that is not open yet
            Assert.Equal(new[] { sourceTip }, Acquire("Season_Event:90104"));
            // the shop unlocks at 100 points (account level 2)
            G.Do(() => CacheData.Inst.SelfInfo.Score = 99);
            var locked = Acquire("Shop");
            // The lock tip comes from a format string filled with level 2.
            Assert.Equal(new[] { G.Do(() => string.Format(FallbackText.Get("", "帳號等級 {0} 開放", "账号等级 {0} 开放", "Unlocks at account level {0}"), 2)) }, locked);
            Assert.True(WardrobeShown());
            Assert.Null(G.Text("CanvasStore/txt_Title"));
            // the server opens the invite again
            GameServer.ActivityOf(account).InviteEnabled = true;
            Assert.Empty(Acquire("Invite"));
            Assert.NotNull(G.Text("CanvasFriendInvite/txt_Title"));
            G.Tap("CanvasFriendInvite/Button_Close");
        }

        [Fact]
        public void D26_LobbyEntrySyncsTheSeasonAndTheCoinIsTheAccounts()
        {
            // mission 1 of event 90101 gave 30 winter-season coins (item 901)
            Login(a => a.ClaimedMissions.Add(1));
            // The server clock is held at Dec15 so that event 90101 counts as open, and finally
            // restores it to null.
            GameServer.ClockMs = Dec15;
            try
            {
                // Resets the coin to -1 and clears the last team-vs reply, so the waits below only
                // see values produced by this lobby entry.
                G.Do(() => { SeasonTime.SyncPlayerNow(Dec15); ItemTool.Inst.SetItem("ActivityCoin", "901", -1); TeamVsCurrentComment.Last = null; });
                G.Do(() => LobbyEvent.Trigger(LobbyEventType.In));
                Assert.True(G.RunUntil(() => ThemeSeasonNet.IsActive && TeamVsCurrentComment.Last != null));
                G.Do(() => ThemeSeasonNet.RequestSeasonCoin());
                // 30 is the coin reward of mission 1, which was claimed at login.
                Assert.True(G.RunUntil(() => ItemTool.Inst.GetItem("ActivityCoin", "901") == 30));
            }
            finally
            {
                GameServer.ClockMs = null;
            }
        }

        [Fact]
        public void D26_GuestLoginEntersTheLobby_HomeAndEquippedSkin_SeasonSync_FightCharacter()
        {
            var id = Guid.NewGuid().ToString("N");
            // the account's character wears another skin than its default
            GameServer.LobbyOf("guest-" + id).Characters[100001] = 1002;
            // Zeroed so that the last assertion proves lobby entry chose the fight character.
            G.Do(() => UserEditorHandler.Inst.FightCharacterID = 0);
            using (var packets = new Recorder<PacketHandlerEvent>(G))
            {
                G.LoginAsGuest(id);
                // The Recorder sees packets only inside this using block; the wait looks for the
                // seasonactivity|info request whose s field is SourceLobbyEnter.
                Assert.True(G.RunUntil(() => packets.All.Exists(p => p.TM == "seasonactivity|info" && (string)p.Data["s"] == ThemeSeasonNet.SourceLobbyEnter)));
            }
            Assert.Equal("大廳", G.Text("CanvasLobby/txt_Title"));
            // The background must show the spine of 1002, the equipped skin.
            Assert.True(G.RunUntil(() => EngineHost.Screen("CanvasBackground").Contains("[Spine 1002_FullBody]")));
            Assert.Equal(100001, G.Do(() => UserEditorHandler.Inst.FightCharacterID));
        }

        [Fact]
        public void I2_QASocietiesEntryOpensTheClubScreen()
        {
            G.Do(() => LobbyEvent.Trigger(LobbyEventType.ShowQA));
            G.Tap("CanvasQA/Menu/Scroll/MenuLayout/Button_Category_社團");
            G.Tap("CanvasQA/Menu/Scroll/MenuLayout/Button_Societies");
            // The QA screen must be gone once the Societies entry is tapped.
            Assert.Null(G.Do(() => EngineHost.Find("CanvasQA")));
            Assert.StartsWith("社團：", G.Text("CanvasSocieties/txt_Title"));
            G.Tap("CanvasSocieties/Button_Close");
        }
    }
}
