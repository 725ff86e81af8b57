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
    [Collection("Game")]
    public class BattleResultTests : IEventListener<BattlePlotEvent>, IEventListener<TableEvent>, IEventListener<GameEvent>
    {
        readonly GameFixture G;
        int plots, tableEvents, resets;
        public BattleResultTests(GameFixture g) => G = g;
        void IEventListener<BattlePlotEvent>.OnEventTrigger(BattlePlotEvent e) => plots++;
        void IEventListener<TableEvent>.OnEventTrigger(TableEvent e) => tableEvents++;
        void IEventListener<GameEvent>.OnEventTrigger(GameEvent e) => resets += e.Type == GameEventType.UserReset ? 1 : 0;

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
            Assert.Equal("30/100", G.Text("CanvasFastTip/img_PassTicket/txt_Exp"));
            Assert.Equal("x1.5", G.Text("CanvasFastTip/img_PassTicket/txt_Bonus"));
        }

        /// <summary>Readies against the bot and returns the server's table for the logged-in account.</summary>
        GameServer.BattleTable OpenServerTable()
        {
            G.Do(() =>
            {
                GameRequestEvent.Trigger(GameRequestEventType.Quit);
                GameData.Inst.IsFriendPK = false;
                GameData.Inst.UserPlayerData = new QUAMEDOR.Player();
                CacheData.Inst.SetCardGameType((int)ECardGameType.EGT_NORMAL);
            });
            G.Run(0.3f);
            G.Do(() => GameRequestEvent.Trigger(GameRequestEventType.Ready));
            Assert.True(G.RunUntil(() => GameData.Inst.UserPlayerData.Account != ""));
            string me = G.Do(() => GameData.Inst.UserPlayerData.Account);
            lock (GameServer.Tables) return GameServer.Tables.Values.Single(t => t.User.Account == me);
        }

        [Fact]
        public void H8_ServerPushesResultWhenHpReachesZeroOrOnGiveUp()
        {
            if (!G.Do(() => WebSocketService.Inst.IsOpen)) G.LoginAsGuest();
            var table = OpenServerTable();
            table.Bot.HP = 100;
            table.Bot.Shield = 0;
            var shown = G.Do(() => GameCreate.Inst.ResultCanvas);
            G.Do(() => GameRequestEvent.Trigger(GameRequestEventType.ReleaseSkill, 102));
            Assert.True(G.RunUntil(() => GameCreate.Inst.ResultCanvas != shown));
            Assert.Equal("CanvasVictory", G.Do(() => GameCreate.Inst.ResultCanvas.name));
            Assert.True(G.RunUntil(() => EngineHost.Find("CanvasVictory/fraction/txt_AddScore")?.GetComponent<Text>()?.text == "+30"));
            lock (GameServer.Tables) Assert.DoesNotContain(table, GameServer.Tables.Values);

            OpenServerTable();
            // the reset reply re-enables Return after an earlier give-up (nothing here pushes table|fight)
            G.Do(() => { EventMGR.Subscribe<GameEvent>(this); GameRequestEvent.Trigger(GameRequestEventType.Reset); });
            Assert.True(G.RunUntil(() => resets > 0));
            G.Do(() => EventMGR.UnSubscribe<GameEvent>(this));
            shown = G.Do(() => GameCreate.Inst.ResultCanvas);
            G.Tap("CanvasGameSetting/btn_Return");
            Assert.True(G.RunUntil(() => GameCreate.Inst.ResultCanvas != shown));
            Assert.Equal("CanvasDefeat", G.Do(() => GameCreate.Inst.ResultCanvas.name));
            Assert.True(G.RunUntil(() => EngineHost.Find("CanvasDefeat/fraction/txt_AddScore")?.GetComponent<Text>()?.text == "-20"));
        }

        [Fact]
        public void H8_ResultCanvasFollowsResultTypeAndFriendPK_PveAndRankCloneNone()
        {
            Push(2, Result(0));
            G.Run(1f);
            Assert.Equal("CanvasDefeat", G.Do(() => GameCreate.Inst.ResultCanvas.name));
            Push(2, Result(2), friendPK: true);
            G.Run(1f);
            Assert.Equal("CanvasFriendPKTie", G.Do(() => GameCreate.Inst.ResultCanvas.name));
            var shown = G.Do(() => GameCreate.Inst.ResultCanvas);
            G.Do(() => { EventMGR.Subscribe<BattlePlotEvent>(this); EventMGR.Subscribe<TableEvent>(this); });
            G.Run(5f);
            tableEvents = 0;
            // PvE: 未到最後一回合且未敗才檢查結束條件
            Push((int)CardGameTypeEnum.MainlandPk, Result(1, 1, 3));
            Push((int)CardGameTypeEnum.MainlandPk, Result(0, 1, 3));
            Push((int)CardGameTypeEnum.MainlandPk, Result(1, 3, 3));
            Assert.Equal(1, plots);
            // 排位：不建結算畫面，1 秒後交出結果
            Push((int)ECardGameType.EGT_TOURNAMENT_NORMAL, Result(1));
            G.Run(1.2f);
            G.Do(() => { EventMGR.UnSubscribe<BattlePlotEvent>(this); EventMGR.UnSubscribe<TableEvent>(this); });
            Assert.Equal(1, tableEvents);
            Assert.Same(shown, G.Do(() => GameCreate.Inst.ResultCanvas));
        }

        [Fact]
        public void H8_PassTicketAtDailyCapShowsFullText_ResetDropsPendingResult()
        {
            var r = Result(1);
            r["Players"][0]["PassTickets"][0]["ExpGained"] = 100;
            r["Players"][0]["PassTickets"][0]["ExpUpStateValue"] = 1f;
            Push(2, r);
            G.Run(6f);
            Assert.Equal(G.Do(() => Utility.Localization.LocalizationMGR.Inst.GetLocalizedString("8370")), G.Text("CanvasFastTip/img_PassTicket/txt_Exp"));
            Assert.Null(G.Do(() => EngineHost.Find("CanvasFastTip/img_PassTicket/txt_Bonus")));
            G.Run(3f);
            Push(2, Result(0));
            G.Do(() => RecordEvent.Trigger(RecordEventType.ClearAllPackets));
            G.Run(6f);
            Assert.Equal("", G.Text("CanvasDefeat/fraction/txt_Score"));
        }
    }
}
