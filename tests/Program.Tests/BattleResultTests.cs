/*
 * Checks how the game turns a table result into its result screen. Some tests push a built
 * table|result packet straight into the packet handler, with a chosen game type and friend-PK
 * flag. Others play a real table against the test server and then give up, time out or beat the
 * bot. The tests read back the result canvas GameCreate holds, the texts under it and, where
 * needed, the game, table and battle-plot events this class counts as a listener. Dispose leaves
 * any open table, so that no round end arrives during a later test that shares the fixture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameNormal;
using Newtonsoft.Json.Linq;
using QUAMEDOR;
using UnityEngine;
using UnityEngine.UI;
using Utility;
using Utility.Event;
using Utility.Singleton;
using Xunit;

namespace ProgramTests
{
    /// <summary>
    /// Joins the xUnit collection that shares one GameFixture, so these tests run one after another
    /// with the others in it, and each must leave the game in a state the next one can start from.
    /// </summary>
    [Collection("Game")]
    public class BattleResultTests : IDisposable, IEventListener<BattlePlotEvent>, IEventListener<TableEvent>, IEventListener<GameEvent>
    {
        readonly GameFixture G;
        /// <summary>
        /// Bumped by the BattlePlotEvent and TableEvent listeners, which are only subscribed inside
        /// the tests that read them; tableEvents is zeroed just before the step it counts.
        /// </summary>
        int plots, tableEvents;
        /// <summary>
        /// Types of the GameEvents raised while this instance is subscribed; Leave clears the list,
        /// so Wait only sees events that came after the last leave.
        /// </summary>
        readonly List<GameEventType> events = new List<GameEventType>();
        public BattleResultTests(GameFixture g)
        {
            G = g;
            // xUnit builds a new instance for each test, so each test subscribes its own list here
            // and unsubscribes it in Dispose.
            G.Do(() => EventMGR.Subscribe<GameEvent>(this));
        }
        void IEventListener<BattlePlotEvent>.OnEventTrigger(BattlePlotEvent e) => plots++;
        void IEventListener<TableEvent>.OnEventTrigger(TableEvent e) => tableEvents++;
        void IEventListener<GameEvent>.OnEventTrigger(GameEvent e) => events.Add(e.Type);

        /// <summary>Leaves the table, so that no round of it ends later.</summary>
        public void Dispose()
        {
            if (G.Do(() => WebSocketService.Inst.IsOpen)) Leave();
            G.Do(() => EventMGR.UnSubscribe<GameEvent>(this));
        }

        /// <summary>
        /// Builds a table|result payload with "me" as the first player and the rival on the other
        /// side: resultType 1 gives the rival 0, 0 gives 1, and 2 gives 1 - 2 = -1. Only "me"
        /// carries a score of 130 (+30), two awards and a pass ticket at 30 of a daily 100 exp with
        /// a 1.5 multiplier. cur and max set the round numbers, which the PvE test uses to be
        /// before or at the last round.
        /// </summary>
        static JObject Result(int resultType, int cur = 1, int max = 1) => JObject.FromObject(new
        {
            CurRoundCount = cur, MaxRoundCount = max,
            Players = new object[]
            {
                new { Account = "me", NickName = "Me", ResultType = resultType, Score = 130, AddScore = 30, HP = 10,
                      Awards = new[] { new { ItemName = "Gold", Count = 100 }, new { ItemName = "Gem", Count = 5 } },
                      PassTickets = new[] { new { Type = 0, ExpLv = 3, ExpGained = 30, ExpDailyMax = 100, ExpUpStateValue = 1.5f } } },
                new { Account = "rival", NickName = "Rival", ResultType = 1 - resultType, HP = 0 },
            }
        });

        /// <summary>
        /// The account is set to "me" so the game takes the first player row as its own, and the
        /// friend-PK flag and game type are set before the packet is raised in the same call,
        /// because the result canvas chosen depends on them.
        /// </summary>
        void Push(int mode, JObject result, bool friendPK = false) => G.Do(() =>
        {
            GameData.Inst.UserPlayerData.Account = "me";
            GameData.Inst.IsFriendPK = friendPK;
            CacheData.Inst.SetCardGameType(mode);
            PacketHandlerEvent.Trigger("table|result", result);
        });

        [Fact]
        public void H8_TableResultShowsVictoryCanvasWithScoreAwardsAndPassTicketTip()
        {
            Push((int)ECardGameType.EGT_NORMAL, Result(1));
            G.Run(6f);
            Assert.Equal("CanvasVictory", G.Do(() => GameCreate.Inst.ResultCanvas.name));
            Assert.Equal("130", G.Text("CanvasVictory/fraction/txt_Score"));
            Assert.Equal("+30", G.Text("CanvasVictory/fraction/txt_AddScore"));
            Assert.Equal(new[] { "Gold", "Gem" }, G.Do(() => EngineHost.Find("CanvasVictory/award/list/Content").GetComponentsInChildren<ResultAwardItem>()
                .Select(i => i.transform.Find("txt_Name").GetComponent<Text>().text).ToArray()));
            Assert.Equal(Vector3.one, G.Do(() => EngineHost.Find("CanvasVictory/award/obj_title").transform.localScale));
            // The pass ticket from Result shows as gained/daily max (30/100) and its multiplier as
            // x1.5.
            Assert.Equal("30/100", G.Text("CanvasFastTip/img_PassTicket/txt_Exp"));
            Assert.Equal("x1.5", G.Text("CanvasFastTip/img_PassTicket/txt_Bonus"));
        }

        /// <summary>
        /// Clears the recorded events after leaving, so a later Wait cannot be satisfied by an
        /// event from the table just left.
        /// </summary>
        void Leave()
        {
            G.LeaveTable();
            events.Clear();
        }

        /// <summary>
        /// Runs the game until an event of type t has been recorded since the last Leave; if
        /// RunUntil gives up, the assertion fails with the type's name.
        /// </summary>
        void Wait(GameEventType t) => Assert.True(G.RunUntil(() => events.Contains(t)), t + " not raised");

        /// <summary>Readies (the match type as the ready request carries it); the table's start resets: the game type is the table's.</summary>
        void Ready(int matchType = 0)
        {
            G.Do(() => GameRequestEvent.Trigger(GameRequestEventType.Ready, matchType));
            // The table's start resets the user, so UserReset marks the new table; callers Leave
            // first, so a reset from an earlier table is no longer in the list.
            Wait(GameEventType.UserReset);
        }

        /// <summary>
        /// Read before an action, so a test can tell a newly cloned result canvas (a different
        /// object) from no new canvas at all.
        /// </summary>
        GameObject Shown() => G.Do(() => GameCreate.Inst.ResultCanvas);

        /// <summary>Gives up with Return and waits for the result to be handled.</summary>
        void GiveUp()
        {
            G.Tap("CanvasGameSetting/btn_Return");
            Wait(GameEventType.TableResult);
        }

        /// <summary>
        /// Gives null when the object or its Text is missing, so it can be polled inside RunUntil
        /// while a canvas is still being built; it calls EngineHost directly, so it must run inside
        /// G.Do or RunUntil.
        /// </summary>
        static string Txt(string path) => EngineHost.Find(path)?.GetComponent<Text>()?.text;

        [Fact]
        public void I2_H8_RobotEntryStartsAFight_KillingTheBotShowsTheVictoryWithScoreAndAwards()
        {
            Leave();
            const string menu = "CanvasQA/Menu/Scroll/MenuLayout/";
            G.Do(() => LobbyEvent.Trigger(LobbyEventType.ShowQA));
            // Opens the battle category of the QA menu, so that its Robot button exists for the
            // next tap.
            G.Tap(menu + "Button_Category_戰鬥");
            Assert.True(G.Tap(menu + "Button_Robot"));
            Wait(GameEventType.TableInit);
            // The QA canvas is gone once the robot table has opened.
            Assert.Null(G.Do(() => EngineHost.Find("CanvasQA")));
            Assert.Equal("1000/1000", G.Text("CanvasCharacterEnemy/Player/txt_HP"));

            // releases until the bot's HP reaches 0, the power refilling (faster here) with time
            var shown = Shown();
            int n = 0;
            // The server's power refill rate is static and shared, so it is raised only for this
            // fight and put back to 50 in finally, even when the wait fails.
            GameServer.PowerPercentPerSecond = 500;
            try
            {
                Assert.True(G.RunUntil(() =>
                {
                    // Asks for a release of skill 101 on every eighth poll, and stops once the
                    // result canvas is no longer the one held before the fight, within a limit of
                    // 20.
                    if (++n % 8 == 0) GameRequestEvent.Trigger(GameRequestEventType.ReleaseSkill, 101);
                    return GameCreate.Inst.ResultCanvas != shown;
                }, 20));
            }
            finally { GameServer.PowerPercentPerSecond = 50; }
            Assert.Equal("CanvasVictory", G.Do(() => GameCreate.Inst.ResultCanvas.name));
            // The HP and added-score texts are polled, not read once, because they may settle
            // after the victory canvas appears.
            Assert.True(G.RunUntil(() => Txt("CanvasCharacterEnemy/Player/txt_HP") == "0/1000"));
            Assert.True(G.RunUntil(() => Txt("CanvasVictory/fraction/txt_AddScore") == "+30"));
            // The award name is compared with the ITEM_NAME of the Gold row in the server's item
            // spec, so the test follows whatever item table the server serves.
            var gold = GameServer.Spec["Items"].Single(r => (string)r["Setting"]["PRIZE_TYPE"] == "Gold");
            Assert.Equal((string)gold["Setting"]["ITEM_NAME"], G.Text("CanvasVictory/award/list/Content/AwardItem/txt_Name"));
        }

        [Fact]
        public void H8_TieOnTimeAndDefeatByGiveUpShowTheirs()
        {
            Leave();
            var shown = Shown();
            // nobody acts until the round's time: the same HP is a tie
            GameServer.RoundMs = 1000;
            try { Ready(1); }
            finally { GameServer.RoundMs = 60000; }
            Assert.True(G.RunUntil(() => GameCreate.Inst.ResultCanvas != shown));
            Assert.Equal("CanvasTie", G.Do(() => GameCreate.Inst.ResultCanvas.name));

            Leave();
            Ready(1);
            GiveUp();
            // Polled by name, because the tie canvas is replaced by the defeat canvas only once
            // the give-up's result has been handled.
            Assert.True(G.RunUntil(() => GameCreate.Inst.ResultCanvas.name == "CanvasDefeat"));
            Assert.True(G.RunUntil(() => Txt("CanvasDefeat/fraction/txt_AddScore") == "-20"));
        }

        [Fact]
        public void E5_H4_H8_TryOutOpensAPveFight_ItsRulesButtonShowsTheRules_ItsResultGoesThroughPve()
        {
            Leave();
            // Narrows the server's character spec to character 1 with skins 101 and 102, so the
            // trial skin 102 set below is one of its skins.
            GameServer.Spec["Character"] = JArray.Parse("[{\"CHARACTERS_ID\":1,\"CHARACTERS_SKINS\":[101,102]}]");
            // no deck of its own: character 1's default deck, its skills from skill|list
            var deck = G.Do(() => NewCharacterTool.Inst.GetDefaultDeckSkills(1));
            Assert.Equal(new[] { 1001, 1002 }, deck);
            try
            {
                // as the wardrobe's try-out does; the room opens, the match screen's ready opens its table
                G.Do(() =>
                {
                    // Cleared first, so the wait below can only be satisfied by the reply of the
                    // room this test opens.
                    RoomPVEComment.Last = null;
                    CacheData.Inst.TrialSkinID = 102;
                    // The fight-match screen is cloned first and opened from the clone's callback,
                    // with character 1 and the default deck read above.
                    BaseCreate.Inst.CloneFightMatchCharacter(() => FightMatchCharacterEvent.Trigger(FightMatchCharacterEventType.OpenFightMatchCharacter, 1, false, false, true, 0, false, 0, deck));
                });
                Assert.True(G.RunUntil(() => RoomPVEComment.Last != null));
                // The room reply carries error code 0.
                Assert.Equal(0, G.Do(() => (int)RoomPVEComment.Last["e"]));
                Wait(GameEventType.UserReset);
                // Once the table's reset arrives, the game type is the story PvE type.
                Assert.Equal((int)CardGameTypeEnum.CharacterStoryPk, G.Do(() => CacheData.Inst.GetCardGameType()));
                Assert.True(G.Tap("CanvasGameSetting/btn_Conditions"));
                // The expected rule text is looked up through the game's localization manager, so
                // the check follows the loaded language.
                Assert.Equal(G.Do(() => Utility.Localization.LocalizationMGR.Inst.GetLocalizedString("Rule_1001_1")), G.Text("CanvasGameRuleTip/txt_Rule"));
                G.Tap("CanvasGameRuleTip/btn_Close");
                Assert.Null(G.Text("CanvasGameRuleTip/txt_Rule"));

                // the PvE result hands the result on and clones no result canvas
                var shown = Shown();
                GiveUp();
                G.Run(1f);
                // The same object means the PvE result cloned no new result canvas; the rules
                // button also goes away with the result.
                Assert.Same(shown, Shown());
                Assert.False(G.Do(() => EngineHost.Find("CanvasGameSetting/btn_Conditions") != null));
            }
            finally { G.Do(() => FightMatchCharacterEvent.Trigger(FightMatchCharacterEventType.CloseFightMatchCharacter)); }
        }

        [Fact]
        public void H8_LeavingARoomRemovesItsResult_RankedTableAfterARefusedReadyGoesThroughTheRankedFlow()
        {
            Leave();
            // the server quits a table left at its round end: the room is left, and its result screen with it
            GameServer.RoundEndQuitMs = 1000;
            try { Ready(1); GiveUp(); }
            finally { GameServer.RoundEndQuitMs = 15000; }
            Assert.NotNull(G.Do(() => EngineHost.Find("CanvasDefeat")));
            Wait(GameEventType.QuitRoom);
            G.Run(0.1f);
            // After QuitRoom and a tenth of a second, the defeat canvas has been removed along
            // with the room.
            Assert.Null(G.Do(() => EngineHost.Find("CanvasDefeat")));

            Leave();
            Ready((int)ECardGameType.EGT_TOURNAMENT_NORMAL);
            // Readying with the tournament type makes that the table's game type.
            Assert.Equal((int)ECardGameType.EGT_TOURNAMENT_NORMAL, G.Do(() => CacheData.Inst.GetCardGameType()));
            var shown = Shown();
            G.Do(() => EventMGR.Subscribe<TableEvent>(this));
            // Zeroed after subscribing, so only the TableEvents raised by the give-up below are
            // counted.
            tableEvents = 0;
            // a stray ready at the table is refused (already at a table): the table keeps its game type
            G.Do(() => GameRequestEvent.Trigger(GameRequestEventType.Ready, 0));
            GiveUp();
            Assert.Equal((int)ECardGameType.EGT_TOURNAMENT_NORMAL, G.Do(() => CacheData.Inst.GetCardGameType()));
            // 排位：不建結算畫面，1 秒後交出結果
            Assert.True(G.RunUntil(() => tableEvents == 1));
            G.Do(() => EventMGR.UnSubscribe<TableEvent>(this));
            Assert.Same(shown, Shown());
        }

        [Fact]
        public void H8_ResultCanvasFollowsResultTypeAndFriendPK_PveChecksItsEndBeforeTheLastRound()
        {
            // Game type 2 with a loss gives the defeat canvas; result type 2 with friend PK set
            // gives the friend-PK tie canvas.
            Push(2, Result(0));
            G.Run(1f);
            Assert.Equal("CanvasDefeat", G.Do(() => GameCreate.Inst.ResultCanvas.name));
            Push(2, Result(2), friendPK: true);
            G.Run(1f);
            Assert.Equal("CanvasFriendPKTie", G.Do(() => GameCreate.Inst.ResultCanvas.name));
            var shown = G.Do(() => GameCreate.Inst.ResultCanvas);
            G.Do(() => { EventMGR.Subscribe<BattlePlotEvent>(this); EventMGR.Subscribe<TableEvent>(this); });
            G.Run(5f);
            // Zeroed after five seconds of running, so TableEvents from the two results above are
            // not counted against the PvE pushes.
            tableEvents = 0;
            // PvE: 未到最後一回合且未敗才檢查結束條件
            Push((int)CardGameTypeEnum.MainlandPk, Result(1, 1, 3));
            Push((int)CardGameTypeEnum.MainlandPk, Result(0, 1, 3));
            Push((int)CardGameTypeEnum.MainlandPk, Result(1, 3, 3));
            G.Run(1.2f);
            G.Do(() => { EventMGR.UnSubscribe<BattlePlotEvent>(this); EventMGR.UnSubscribe<TableEvent>(this); });
            // Only the first push, a win before the last round, runs the end check and raises one
            // battle plot. None of the three raises a TableEvent or replaces the friend-PK tie
            // canvas.
            Assert.Equal(1, plots);
            Assert.Equal(0, tableEvents);
            Assert.Same(shown, G.Do(() => GameCreate.Inst.ResultCanvas));
        }

        [Fact]
        public void H8_PassTicketAtDailyCapShowsFullText_ResetDropsPendingResult()
        {
            var r = Result(1);
            // With the gain at the daily cap of 100 and no multiplier, the exp line shows the
            // localized full text instead of 100/100, and the bonus line is absent.
            r["Players"][0]["PassTickets"][0]["ExpGained"] = 100;
            r["Players"][0]["PassTickets"][0]["ExpUpStateValue"] = 1f;
            Push(2, r);
            G.Run(6f);
            Assert.Equal(G.Do(() => Utility.Localization.LocalizationMGR.Inst.GetLocalizedString("8370")), G.Text("CanvasFastTip/img_PassTicket/txt_Exp"));
            Assert.Null(G.Do(() => EngineHost.Find("CanvasFastTip/img_PassTicket/txt_Bonus")));
            G.Run(3f);
            Push(2, Result(0));
            // Clearing all packets right after pushing the defeat drops it before it is shown, so
            // six seconds later the defeat canvas's score text is still empty instead of 130.
            G.Do(() => RecordEvent.Trigger(RecordEventType.ClearAllPackets));
            G.Run(6f);
            Assert.Equal("", G.Text("CanvasDefeat/fraction/txt_Score"));
        }
    }
}
