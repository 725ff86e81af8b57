/*
 * Plays tables against the test server's bot and checks the game's side of each battle request and
 * push: the events raised, error tips and message boxes, HUD texts, hits and vibrations, the emoji
 * panel and the hit flash. From its constructor to Dispose, the instance records every GameEvent
 * (with the user's power-level text at that moment), VibrationEvent, raw packet and tip, and the
 * tests assert on these lists. OpenTable quits and readies a new table, while Quit, ReplyTo,
 * GiveUp and Wait run the game until their condition holds or fail. Some tests change static
 * GameServer timings and restore them in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameCharacter;
using Newtonsoft.Json.Linq;
using QUAMEDOR;
using UnityEngine;
using Utility;
using Utility.Event;
using Utility.Singleton;
using Xunit;

namespace ProgramTests
{
    /// <summary>
    /// Shares the single GameFixture with the other tests in the collection, so they run one after
    /// another and Dispose must leave no table behind.
    /// </summary>
    [Collection("Game")]
    public class BattleTests : IDisposable, IEventListener<GameEvent>, IEventListener<VibrationEvent>, IEventListener<PacketHandlerEvent>, IEventListener<TipEvent>
    {
        readonly GameFixture G;
        readonly List<GameEvent> events = new List<GameEvent>();
        readonly List<VibrationEvent> vibrations = new List<VibrationEvent>();
        /// <summary>
        /// Every packet the handler raises, which ReplyTo and the round-end test search by TM and
        /// read by Data.
        /// </summary>
        readonly List<PacketHandlerEvent> packets = new List<PacketHandlerEvent>();
        /// <summary>
        /// Content of each TipEvent; a test clears it just before the step whose tips it checks.
        /// </summary>
        readonly List<string> tips = new List<string>();
        /// <summary>The user HUD's power level when the last event of each type was raised.</summary>
        readonly Dictionary<GameEventType, string> powerTextAt = new Dictionary<GameEventType, string>();

        public BattleTests(GameFixture g)
        {
            G = g;
            G.Do(() =>
            {
                EventMGR.Subscribe<GameEvent>(this);
                EventMGR.Subscribe<VibrationEvent>(this);
                EventMGR.Subscribe<PacketHandlerEvent>(this);
                EventMGR.Subscribe<TipEvent>(this);
                // Sets the same card game type that OpenTable's ready asks for.
                CacheData.Inst.SetCardGameType(1);
            });
            // The shared connection is reused, and a guest login happens only when no socket is
            // open yet.
            if (!G.Do(() => WebSocketService.Inst.IsOpen)) G.LoginAsGuest();
        }

        /// <summary>Leaves the table, so that no round of it ends later.</summary>
        public void Dispose()
        {
            Quit("");
            G.Do(() =>
            {
                EventMGR.UnSubscribe<GameEvent>(this);
                EventMGR.UnSubscribe<VibrationEvent>(this);
                EventMGR.UnSubscribe<PacketHandlerEvent>(this);
                EventMGR.UnSubscribe<TipEvent>(this);
            });
        }

        void IEventListener<GameEvent>.OnEventTrigger(GameEvent e)
        {
            events.Add(e);
            // Read while the event is handled, so the stored text is the power level shown at that
            // moment; a later event of the same type overwrites it.
            powerTextAt[e.Type] = Txt("CanvasCharacterUser/Player/txt_PowerLevel");
        }
        void IEventListener<VibrationEvent>.OnEventTrigger(VibrationEvent e) => vibrations.Add(e);
        void IEventListener<PacketHandlerEvent>.OnEventTrigger(PacketHandlerEvent e) => packets.Add(e);
        void IEventListener<TipEvent>.OnEventTrigger(TipEvent e) => tips.Add(e.Content);

        bool Has(GameEventType t) => events.Any(e => e.Type == t);

        /// <summary>Leaves any table, then readies: the server opens a table against a bot, whose start asks for its
        /// snapshot (applied with its position state, then the live one held meanwhile).</summary>
        void OpenTable()
        {
            Quit("");
            events.Clear();
            G.Do(() => GameRequestEvent.Trigger(GameRequestEventType.Ready, 1));
            // Two TablePosState events mean both the snapshot's state and the live push held back
            // until it was applied have gone out; events was cleared above, so none from an
            // earlier table count.
            Assert.True(G.RunUntil(() => events.Count(e => e.Type == GameEventType.TablePosState) == 2));
        }

        /// <summary>Sends quit and waits for its successful reply (which clears IsFriendFight).</summary>
        void Quit(string reason)
        {
            G.Do(() =>
            {
                // Set true first, so that seeing it false later can only come from this quit's
                // reply; if it were already false, the wait would end at once.
                CacheData.Inst.IsFriendFight = true;
                GameRequestEvent.Trigger(GameRequestEventType.Quit, 0, reason);
            });
            Assert.True(G.RunUntil(() => !CacheData.Inst.IsFriendFight));
        }

        /// <summary>Sends a request and returns the server's reply to it, once the game has handled it.</summary>
        JObject ReplyTo(string target, Action send)
        {
            // Counts the earlier replies to target before sending, so the wait needs a new one,
            // and the last reply is then returned as this request's answer.
            int before = packets.Count(p => p.TM == target);
            G.Do(send);
            Assert.True(G.RunUntil(() => packets.Count(p => p.TM == target) > before), target + " not answered");
            return packets.Last(p => p.TM == target).Data;
        }

        /// <summary>Taps Return: the table's reset lifted the block of an earlier give-up (nothing here pushes table|fight).</summary>
        void GiveUp(int taps = 1)
        {
            for (int i = 0; i < taps; i++) G.Tap("CanvasGameSetting/btn_Return");
            Wait(GameEventType.UserGiveup);
        }

        GameEvent Wait(GameEventType t)
        {
            Assert.True(G.RunUntil(() => Has(t)), t + " not raised");
            // Returns the latest event of that type, not the first, so repeated requests read
            // their own reply.
            return events.Last(e => e.Type == t);
        }

        /// <summary>The Text at path, read on the engine thread (inside RunUntil/Do).</summary>
        static string Txt(string path) => EngineHost.Find(path)?.GetComponent<UnityEngine.UI.Text>()?.text;
        /// <summary>
        /// The tip is the Text of the object at the top-level path txt_Tip.
        /// </summary>
        static string Tip() => Txt("txt_Tip");

        [Fact]
        public void H1_BattleRepliesRaiseTheirGameEventsOrErrors()
        {
            OpenTable();
            Assert.Equal(new[] { 101, 102, 103 }, Wait(GameEventType.UserReady).UserReady.UseSkills[0]);

            G.Do(() => GameRequestEvent.Trigger(GameRequestEventType.SelectCard, 14));
            // Selecting position 14 is answered with that position alone, and selecting it again
            // gives the select error.
            Assert.Equal(new[] { 14 }, Wait(GameEventType.UserSelectCard).UserSelectCard.PosIDs);
            // a top-row card: nothing falls into its slot
            G.Do(() => GameRequestEvent.Trigger(GameRequestEventType.SelectCard, 14));
            Wait(GameEventType.UserSelectCardError);
            G.Do(() => GameRequestEvent.Trigger(GameRequestEventType.UnselectCard, 14));
            Assert.Empty(Wait(GameEventType.UserUnselectCard).UserUnselectCard.PosIDs);

            // 400220 (not selected) is silent; another unselect error shows its code
            tips.Clear();
            // The 400220 reply raises no tip and no second UserUnselectCard event; only the one
            // from the unselect above is recorded.
            Assert.Equal(400220, (int)ReplyTo(GameNormalS2CEvent.UserUnselectCard, () => GameRequestEvent.Trigger(GameRequestEventType.UnselectCard, 14))["e"]);
            Assert.Empty(tips);
            Assert.Single(events, e => e.Type == GameEventType.UserUnselectCard);
            G.Do(() => GameRequestEvent.Trigger(GameRequestEventType.UnselectCard, 16));
            // Other unselect errors show as E:code||ErrString:message, here code 400211 for
            // position 16.
            Assert.True(G.RunUntil(() => Tip() == "E:400211||ErrString:no card at 16"));

            G.Do(() => GameRequestEvent.Trigger(GameRequestEventType.ReleaseSkill, 101));
            Wait(GameEventType.UserReleaseSkill);
            G.Do(() => GameRequestEvent.Trigger(GameRequestEventType.ReleaseSkill, 999));
            // An unknown skill id (999) is refused with the localized text of key 899.
            Assert.True(G.RunUntil(() => Tip() == LocalizationText("899")));
        }

        static string LocalizationText(string key) => Utility.Localization.LocalizationMGR.Inst.GetLocalizedString(key);

        /// <summary>
        /// Each quit reason maps to its own message key, and a reason with no key of its own falls
        /// back to 8093.
        /// </summary>
        [Theory]
        [InlineData("FriendRejectFight", "8010")]
        [InlineData("FriendBusyFight", "8001")]
        [InlineData("SomethingElse", "8093")]
        public void H1_QuitShowsTheMessageBoxItsReasonNames(string reason, string key)
        {
            // boxes left open by earlier tests
            for (int i = 0; i < 5 && G.Text("txt_Content") != null; i++) G.Tap("btn_Confirm");
            G.Do(() => GameRequestEvent.Trigger(GameRequestEventType.Quit, 0, reason));
            Assert.True(G.RunUntil(() => Txt("txt_Content") == LocalizationText(key)));
            // A quit with one of these reasons only shows the box and does not leave the room.
            Assert.False(Has(GameEventType.QuitRoom));
            G.Tap("btn_Confirm");
            Assert.True(G.RunUntil(() => Txt("txt_Content") == null));
        }

        [Fact]
        public void H1_RoundEndTimeOutQuitsTheRoom_InTheLobbyItIsIgnored()
        {
            OpenTable();
            // The server's round-end quit is shortened to 300 ms for this table and restored in
            // finally, so later tables keep the 15 s wait.
            GameServer.RoundEndQuitMs = 300;
            try
            {
                // the result is out and the table waits at its round end: the server's time-out quits the room
                GiveUp();
                Wait(GameEventType.QuitRoom);
            }
            finally { GameServer.RoundEndQuitMs = 15000; }
            // The room was left because the server pushed user|quit with the reason
            // RoundEndTimeupQuit.
            Assert.Contains(packets, p => p.TM == "user|quit" && (string)p.Data["s"] == "RoundEndTimeupQuit");
            Assert.Equal(BaseService.BaseServiceState.Lobby, G.Do(() => CacheData.Inst.NowState));
            Assert.False(G.Do(() => GameNormalServiceLocator.Inst.GetService<CanvasCharacterUser>().IsShow));
            events.Clear();
            // Quit waits for the reply, so the check that no QuitRoom follows is made after the
            // game has handled the same reason while already in the lobby.
            Quit("RoundEndTimeupQuit");
            Assert.False(Has(GameEventType.QuitRoom));
        }

        [Fact]
        public void H1_ReleaseWithoutPowerShowsItsTip_UntilThePowerRefills()
        {
            OpenTable();
            // two power levels: two releases, then the power tip until the bar (70% after two hits) fills again
            for (int i = 0; i < 2; i++) Assert.Equal(0, (int)ReplyTo(GameNormalS2CEvent.UserReleaseSkill, () => GameRequestEvent.Trigger(GameRequestEventType.ReleaseSkill, 101))["e"]);
            tips.Clear();
            ReplyTo(GameNormalS2CEvent.UserReleaseSkill, () => GameRequestEvent.Trigger(GameRequestEventType.ReleaseSkill, 101));
            // The third release gives exactly one tip, the localized text of key 100.
            Assert.Equal(new[] { LocalizationText("100") }, tips);
            int n = 0;
            Assert.True(G.RunUntil(() =>
            {
                // Releases on every tenth poll, spreading the requests over the refill time, until
                // three UserReleaseSkill events have been recorded.
                if (++n % 10 == 0) GameRequestEvent.Trigger(GameRequestEventType.ReleaseSkill, 101);
                return events.Count(e => e.Type == GameEventType.UserReleaseSkill) == 3;
            }));
        }

        [Fact]
        public void H2_ResetResumesTheRoundAndHoldsLivePositionStateUntilApplied()
        {
            OpenTable();
            var order = events.Where(e => e.Type == GameEventType.UserReset || e.Type == GameEventType.TablePosState).ToList();
            // The reset comes first, then the snapshot's position state, then the live push that
            // was held back.
            Assert.Equal(GameEventType.UserReset, order[0].Type);
            // the round's time left is counted again to its end; the held live push, with the server's time left, comes after it
            var snapshot = order[1].TablePosState.Players[0].PosStateInfo[0].Status[0].TimeArgs;
            var live = order[2].TablePosState.Players[0].PosStateInfo[0].Status[0].TimeArgs;
            // With RoundMs at 60000, the snapshot's time left lies between 55000 and 60000, and
            // the live push's between 55000 and 59999; both share the same third argument.
            Assert.InRange(snapshot[1], GameServer.RoundMs - 5000, GameServer.RoundMs);
            Assert.Equal(snapshot[2], live[2]);
            Assert.InRange(live[1], GameServer.RoundMs - 5000, GameServer.RoundMs - 1);
            Assert.True(G.Do(() => GameNormalServiceLocator.Inst.GetService<CanvasCharacterUser>().IsShow));
        }

        [Fact]
        public void H2_NewerResetDropsHeldPushes_FailedResetLeavesTheRoom()
        {
            OpenTable();
            events.Clear();
            var snapshot = G.Do(() => GameData.Inst.TableInitInfo);
            var reset = JObject.FromObject(new { e = 0, MatchType = 1, TableState = "TableRoundStart", TableInit = snapshot, TableFight = new { } });
            var live = JObject.Parse("{\"Players\":[{\"Account\":\"x\"}]}");
            // Raised in one call: the first reset holds back the live push, and the second reset
            // drops it, so the push is never raised.
            G.Do(() =>
            {
                PacketHandlerEvent.Trigger(GameNormalS2CEvent.UserReset, reset);
                PacketHandlerEvent.Trigger(GameNormalS2CEvent.TablePosState, live);
                PacketHandlerEvent.Trigger(GameNormalS2CEvent.UserReset, reset);
            });
            G.Run(0.2f);
            Assert.Equal(2, events.Count(e => e.Type == GameEventType.UserReset));
            Assert.DoesNotContain(events, e => e.Type == GameEventType.TablePosState);
            // no hold outside a reset: the push goes straight out
            G.Do(() => PacketHandlerEvent.Trigger(GameNormalS2CEvent.TablePosState, live));
            Assert.Single(events, e => e.Type == GameEventType.TablePosState);
            // a snapshot without TableInit still applies its match type, and no listener throws on it
            var thrown = new List<string>();
            // Collects exceptions logged while the snapshot without TableInit is handled, so a
            // listener that throws fails the test.
            Action<string, string, LogType> onLog = (m, st, type) => { if (type == LogType.Exception) thrown.Add(m); };
            G.Do(() => Application.logMessageReceived += onLog);
            G.Do(() => PacketHandlerEvent.Trigger(GameNormalS2CEvent.UserReset, JObject.FromObject(new { e = 0, MatchType = 2, TableState = "TableRoundStart", TableFight = new { } })));
            Assert.True(G.RunUntil(() => events.Count(e => e.Type == GameEventType.UserReset) == 3));
            G.Do(() => Application.logMessageReceived -= onLog);
            // The match type of 2 is applied to the game type even without a TableInit.
            Assert.Equal(2, G.Do(() => CacheData.Inst.GetCardGameType()));
            Assert.Empty(thrown);

            Quit("");
            events.Clear();
            // After the quit there is no table to reset, so the reset fails, and the game leaves
            // the room and hides the user's HUD.
            G.Do(() => GameRequestEvent.Trigger(GameRequestEventType.Reset));
            Wait(GameEventType.QuitRoom);
            Assert.False(G.Do(() => GameNormalServiceLocator.Inst.GetService<CanvasCharacterUser>().IsShow));
        }

        [Fact]
        public void H3_FighterHudsShowBothPlayersAndPlayHits()
        {
            OpenTable();
            Assert.Equal(G.Do(() => CacheData.Inst.SelfInfo.NickName), G.Text("CanvasCharacterUser/Player/txt_Name"));
            Assert.Equal("Bot", G.Text("CanvasCharacterEnemy/Player/txt_Name"));
            Assert.Equal("1000/1000", G.Text("CanvasCharacterEnemy/Player/txt_HP"));
            vibrations.Clear();

            // the user's skill: two hits of 120 on the bot, the first mostly taken by its 100 shield
            G.Do(() => GameRequestEvent.Trigger(GameRequestEventType.ReleaseSkill, 102));
            Assert.True(G.RunUntil(() => Txt("CanvasCharacterEnemy/FloatingWordCreater/Damage_Shield") == "-100"));
            Assert.True(G.RunUntil(() => Txt("CanvasCharacterEnemy/Player/txt_HP") == "860/1000"));
            Assert.Equal("240", G.Text("CanvasCharacterEnemy/TotalDamageRoot/TotalDamage/txt_TotalDamage"));
            // the bot's answer hits the user: flash and a medium vibration
            Assert.True(G.RunUntil(() => Txt("CanvasCharacterUser/Player/txt_HP") == "980/1000"));
            Assert.Contains(vibrations, v => v.Type == VibrationEventType.Flash && v.Size == 10f);
            Assert.True(G.Do(() => EngineHost.Find("CanvasHit/Flash") != null));

            // the release's pushes reach the user's power bar: the refill, then the level the skill took
            string account = G.Do(() => CacheData.Inst.Account);
            var add = Wait(GameEventType.TableAddPower).TableAddPower.Players.Single(p => p.Account == account).AddResult.Single();
            Assert.Equal($"{add.AffterPowerLevel}", powerTextAt[GameEventType.TableAddPower]);
            var release = Wait(GameEventType.TableSkillRelease).TableSkillRelease.Players.Single().SkillRelease;
            // The release starts from the level the refill left and takes one level, for example 2
            // then 1, and the HUD showed each level when its event was raised.
            Assert.Equal((add.AffterPowerLevel, add.AffterPowerLevel - 1), (release.BeforePowerLevel, release.AffterPowerLevel));
            Assert.Equal($"{release.AffterPowerLevel}", powerTextAt[GameEventType.TableSkillRelease]);

            // the result resets both HUDs for the result screen: the bot, down to 0 HP, shows dead
            lock (GameServer.Tables) GameServer.Tables.Values.Single(t => t.User.Account == account).Bot.HP = 100;
            G.Do(() => GameRequestEvent.Trigger(GameRequestEventType.ReleaseSkill, 102));
            Wait(GameEventType.TableResult);
            Assert.NotNull(G.Do(() => EngineHost.Find("CanvasCharacterEnemy/Player/img_Dead")));
            Assert.Null(G.Do(() => EngineHost.Find("CanvasCharacterUser/Player/img_Dead")));
        }

        [Fact]
        public void H4_ReturnGivesUpOnce()
        {
            OpenTable();
            GiveUp(2);
            // Waits for the result packet before counting, so both taps have been handled; only
            // one give-up event, success or failure, is raised for the two.
            Assert.True(G.RunUntil(() => packets.Any(p => p.TM == "table|result")));
            Assert.Single(events, e => e.Type == GameEventType.UserGiveup || e.Type == GameEventType.UserGiveupFailed);
        }

        [Fact]
        public void H4_EmojiIsSentAndLockedForItsCooldown()
        {
            // the item rows spec|list brings: emoji_cry is not a playable emoji
            G.Do(() => ItemTable.Inst.SaveData("[{\"Setting\":{\"ITEM_NAME\":\"emoji_smile\",\"PRIZE_TYPE\":\"Emoji\",\"TARGET_ID\":\"1\",\"ICON\":\"emoji_smile\"}},"
                + "{\"Setting\":{\"ITEM_NAME\":\"emoji_cry\",\"PRIZE_TYPE\":\"Item\",\"TARGET_ID\":\"1\",\"ICON\":\"emoji_cry\"}}]"));
            OpenTable();
            // only the playable emoji gets a button; the chat button opens the panel
            Assert.True(G.Tap("CanvasGameSetting/btn_Chat"));
            Assert.True(G.Do(() => EngineHost.Find("CanvasGameSetting/EmojiLayout/btn_Emoji_1") != null));
            Assert.False(G.Do(() => EngineHost.Find("CanvasGameSetting/EmojiLayout/btn_Emoji_2") != null));
            // Polled rather than read once, with the icon expected to end up as emoji_smile.
            Assert.True(G.RunUntil(() => EngineHost.Find("CanvasGameSetting/EmojiLayout/btn_Emoji_1/img_Icon").GetComponent<UnityEngine.UI.Image>().sprite.name == "emoji_smile"));

            G.Tap("CanvasGameSetting/EmojiLayout/btn_Emoji_1");
            var reply = Wait(GameEventType.UserEmoji);
            // The reply carries the emoji key emoji_1 in s and the item name in EmojiName.
            Assert.Equal("emoji_1", (string)reply.JObject["s"]);
            Assert.Equal("emoji_smile", (string)reply.JObject["EmojiName"]);
            // locked for 1 s after the reply: a tap only shows the cooldown tip
            G.Tap("CanvasGameSetting/btn_Chat");
            G.Tap("CanvasGameSetting/EmojiLayout/btn_Emoji_1");
            // A tap within the one-second cooldown shows key 398's text with its N replaced by 1
            // and sends nothing, so a single UserEmoji event remains.
            Assert.True(G.RunUntil(() => Tip() == LocalizationText("398").Replace("N", "1")));
            Assert.Single(events, e => e.Type == GameEventType.UserEmoji);
            G.Run(1f);
            G.Tap("CanvasGameSetting/EmojiLayout/btn_Emoji_1");
            // After a second has run, the same tap sends again, giving a second UserEmoji event.
            Assert.True(G.RunUntil(() => events.Count(e => e.Type == GameEventType.UserEmoji) == 2));
        }

        [Fact]
        public void H5_HitFlashFadesInAndOut_TableInitClearsIt()
        {
            G.Do(() => HitEvent.Trigger(HitEventType.Flashing));
            var flash = G.Do(() => EngineHost.Find("CanvasHit/Flash").GetComponent<CanvasGroup>());
            G.Run(0.5f);
            // Half a second in, the flash is nearly opaque, and 1.1 seconds in it has faded to 0.
            Assert.True(G.Do(() => flash.alpha) > 0.9f);
            G.Run(0.6f);
            Assert.Equal(0f, G.Do(() => flash.alpha));
            G.Do(() => HitEvent.Trigger(HitEventType.Flashing));
            G.Run(0.2f);
            // A TableInit raised mid-flash removes the Flash object and leaves its CanvasGroup at
            // alpha 0.
            G.Do(() => GameEvent.Trigger(GameEventType.TableInit, tableInit: new TableInit()));
            Assert.Null(G.Do(() => EngineHost.Find("CanvasHit/Flash")));
            Assert.Equal(0f, G.Do(() => flash.alpha));
        }
    }
}
