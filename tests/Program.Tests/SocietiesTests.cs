/*
 * Covers club screens fed either by the test game server or by packets fired straight into the
 * packet handler. These are the week boss milestone card with its tooltip and info card, the club
 * boss result panel and its grade table, the race-group result summary, and the rules that grade a
 * boss by the HP it has left. Connect logs in only when the socket is closed. OpenMilestone clears
 * the cached milestone data so its wait sees fresh replies. PushBossResult and PushRace fire
 * result packets the way the server's would arrive. Result panels are told apart by object
 * identity, so a test waits for a new panel rather than one left open. Tests that change the
 * server's data put it back in finally, since the game and its server are shared by the
 * collection.
 */
using System.Collections.Generic;
using System.Linq;
using Lobby;
using QUAMEDOR;
using UnityEngine;
using UnityEngine.UI;
using Utility;
using Utility.DataTable;
using Utility.Singleton;
using Xunit;

namespace ProgramTests
{
    [Collection("Game")]
    public class SocietiesTests
    {
        readonly GameFixture G;
        public SocietiesTests(GameFixture g) => G = g;

        /// <summary>
        /// Orange marks the grade table's header cell for the boss's difficulty.
        /// </summary>
        static readonly Color32 Orange = new Color32(210, 131, 24, 255);

        void Connect()
        {
            // Reusing an open socket avoids a new guest login for every test.
            if (!G.Do(() => MonoSingleton<WebSocketService>.Inst.IsOpen)) G.LoginAsGuest();
        }

        void OpenMilestone()
        {
            Connect();
            G.Do(() =>
            {
                // Both caches are nulled first, so the wait passes only on the replies to this
                // request.
                SocietiesCache.WeekBoss = null;
                SocietiesCache.WeekBossRank = null;
                SocietiesMilestoneEvent.Trigger(SocietiesMilestoneEventType.OpenMilestone);
            });
            // the server's replies: milestone record and the club's week rank
            Assert.True(G.RunUntil(() => SocietiesCache.WeekBoss != null && SocietiesCache.WeekBossRank != null));
            // A short run lets the card lay out after the data arrives.
            G.Run(0.1f);
        }

        [Fact]
        public void G1_MilestoneShowsWeekBossTiersFromServerAndCloses()
        {
            OpenMilestone();
            const string card = "CanvasSocietiesMilestone/img_Card/";
            // last week (settled, club target cleared → ×1.5, tier 1 received) has tiers to redeem: shown first
            Assert.Equal("3,200,000", G.Text(card + "img_CardHeader/txt_MilestoneMine"));
            Assert.Equal("×15", G.Text(card + "LoopVerticalScroll/Content/Tier_0/txt_Reward"));
            Assert.Equal("已領取", G.Text(card + "LoopVerticalScroll/Content/Tier_0/txt_State"));
            Assert.Equal("已達成", G.Text(card + "LoopVerticalScroll/Content/Tier_1/txt_State"));
            Assert.Null(G.Text(card + "txt_MilestoneNext"));
            // Tapping the current-week label switches the card to this week, which carries no
            // bonus, so rewards read ×10.
            Assert.True(G.Tap(card + "txt_MilestoneWeekCur"));
            Assert.Equal("1,250,000", G.Text(card + "img_CardHeader/txt_MilestoneMine"));
            Assert.Equal("4,000,000", G.Text(card + "LoopVerticalScroll/Content/Tier_3/txt_Target"));
            Assert.Equal("×10", G.Text(card + "LoopVerticalScroll/Content/Tier_0/txt_Reward"));
            Assert.Equal("結算後系統自動發放", G.Text(card + "LoopVerticalScroll/Content/Tier_1/txt_State"));
            Assert.Equal("下一階：2,000,000", G.Text(card + "txt_MilestoneNext"));
            // The gap to the next tier is 2,000,000 − 1,250,000 = 750,000.
            Assert.Equal("差 750,000", G.Text(card + "txt_MilestoneGap"));
            Assert.True(G.Tap(card + "btn_CloseView"));
            Assert.False(G.Do(() => CanvasSocietiesMilestone.IsOpened));
            // Once closed, the card's texts no longer exist.
            Assert.Null(G.Text(card + "txt_Title"));
        }

        [Fact]
        public void G1_ClubTargetClearedInRankSnapshotBoostsThisWeek()
        {
            // This changes the server's own week boss data, and finally turns it back off.
            var week = GameServer.Societies["WeekBoss"];
            week["TargetCleared"] = true;
            try
            {
                OpenMilestone();
                // The reward updates only when the rank snapshot arrives, so it is polled. ×15 is
                // the base ×10 times 1.5.
                Assert.True(G.RunUntil(() => EngineHost.Find("CanvasSocietiesMilestone/img_Card/LoopVerticalScroll/Content/Tier_0/txt_Reward").GetComponent<Text>().text == "×15"));
                Assert.Contains("下列獎勵已含 1.5 倍加成", G.Text("CanvasSocietiesMilestone/img_Card/img_MilestoneBonusTip/txt_MilestoneBonusTip"));
            }
            finally
            {
                week["TargetCleared"] = false;
                // The milestone is closed here even if an assertion above failed.
                G.Do(() => SocietiesMilestoneEvent.Trigger(SocietiesMilestoneEventType.CloseMilestone));
            }
        }

        [Fact]
        public void G2_TooltipOpensBelowItsAnchor_ClosesOnBackground()
        {
            OpenMilestone();
            // last week is shown first (redeemable); its bonus tip opens nothing
            Assert.True(G.Tap("CanvasSocietiesMilestone/img_Card/img_MilestoneBonusTip"));
            // The last week's bonus tip has no tooltip, so tapping it opens nothing.
            Assert.False(G.Do(() => CanvasSocietiesTip.IsOpened));
            Assert.True(G.Tap("CanvasSocietiesMilestone/img_Card/txt_MilestoneWeekCur"));
            Assert.True(G.Tap("CanvasSocietiesMilestone/img_Card/img_MilestoneBonusTip"));
            G.Run(0.1f);
            // The tooltip wraps by inserting line breaks, so lengths are compared after removing
            // them.
            Assert.Equal("社團完成指定討伐目標後，個人里程碑的碎片獎勵提升至1.5倍。".Length, G.Text("CanvasSocietiesTip/Layout/Tooltip/img_Bg/txt_desc").Replace("\n", "").Length);
            G.Do(() =>
            {
                var tip = (RectTransform)EngineHost.Find("CanvasSocietiesTip/Layout/Tooltip").transform;
                var anchor = (RectTransform)EngineHost.Find("CanvasSocietiesMilestone/img_Card/img_MilestoneBonusTip/txt_MilestoneBonusTip").transform;
                var corners = new Vector3[4];
                // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so
                // corners[0].y is the anchor's bottom edge.
                anchor.GetWorldCorners(corners);
                // arrow up: the bubble's top (pivot y 1) sits just below the anchor's bottom edge
                Assert.Equal(1f, tip.pivot.y);
                // The bubble's top must sit below that edge by less than 20 units.
                Assert.True(tip.position.y < corners[0].y && tip.position.y > corners[0].y - 20f);
                Assert.Equal("img_TipUpCenter", tip.Find("img_Bg").GetComponent<Image>().sprite.name);
                // The tooltip and the info card are never shown together here.
                Assert.Null(EngineHost.Find("CanvasSocietiesTip/Layout/InfoPopup"));
            });
            Assert.True(G.Tap("CanvasSocietiesTip/Layout/BackgroundCloseFullScreenScaler"));
            Assert.False(G.Do(() => CanvasSocietiesTip.IsOpened));
            G.Do(() => SocietiesMilestoneEvent.Trigger(SocietiesMilestoneEventType.CloseMilestone));
        }

        [Fact]
        public void G3_InfoCardSplitsRowsStripsBulletsAndHidesLowerCloseHint()
        {
            OpenMilestone();
            Assert.True(G.Tap("CanvasSocietiesMilestone/img_Card/txt_MilestoneNote"));
            const string content = "CanvasSocietiesTip/Layout/InfoPopup/img_InfoCard/InfoScroll/InfoContent/";
            Assert.Equal("領獎規則", G.Text("CanvasSocietiesTip/Layout/InfoPopup/img_InfoCard/txt_InfoTitle"));
            Assert.Equal("每個已達成階段均可獲得一份獎勵", G.Text(content + "InfoRowTemplate(Clone)/txt_Line"));
            // While the info card is open, the milestone's lower close hint is disabled. Closing
            // the card enables it again.
            Assert.False(G.Do(() => EngineHost.Find("CanvasSocietiesMilestone/txt_CloseHint").GetComponent<Text>().enabled));
            // The text uses both a literal "/n" and a real newline as line breaks, and starts
            // lines with "・" or "- " bullets.
            G.Do(() => CanvasSocietiesTip.ShowInfo("T", "・first/n/n- second\nthird"));
            G.Do(() =>
            {
                var rows = EngineHost.Find(content.TrimEnd('/')).transform;
                // Child 0 is the row template and is skipped. Only active rows count, so rows left
                // over from the earlier text are ignored.
                var active = Enumerable.Range(1, rows.childCount - 1).Select(i => rows.GetChild(i)).Where(r => r.gameObject.activeSelf).ToList();
                Assert.Equal(new[] { "first", "second", "third" }, active.Select(r => r.Find("txt_Line").GetComponent<Text>().text));
                // Bullet markers are stripped from the line and shown as the row's bullet instead.
                // "third" had none, so its bullet is hidden.
                Assert.Equal(new[] { true, true, false }, active.Select(r => r.Find("txt_Bullet").gameObject.activeSelf));
                // The blank line from "/n/n" becomes 28 of top padding on the row after it rather
                // than a row of its own.
                Assert.Equal(new[] { 0, 28, 0 }, active.Select(r => r.GetComponent<HorizontalLayoutGroup>().padding.top));
            });
            Assert.True(G.Tap("CanvasSocietiesTip/Layout/InfoPopup/img_InfoMask"));
            Assert.True(G.Do(() => EngineHost.Find("CanvasSocietiesMilestone/txt_CloseHint").GetComponent<Text>().enabled));
            G.Do(() => SocietiesMilestoneEvent.Trigger(SocietiesMilestoneEventType.CloseMilestone));
        }

        const string Boss = "SocietiesResultCanvas", Box = Boss + "/ScaledContentWrapper/FxContainer/img_OverBox/", Daily = Box + "ResultDaily/",
            Award = Boss + "/ScaledContentWrapper/FxContainer/ResultAward/list/Content/AwardItem/", Popup = Boss + "/GradeRewardPopup/img_GradeRewardPanel/";

        static string Sprite(string path) => EngineHost.Find(path).GetComponent<Image>().sprite.name;

        /// <summary>Waits for a club boss result panel other than the one shown before.</summary>
        void WaitBossPanel(GameObject shown) =>
            Assert.True(G.RunUntil(() => { var c = EngineHost.Find(Boss); return c != null && c != shown; }));

        /// <summary>table|result of a club boss table (game type, the data's day boss 102 of 2000 HP) as the server sends it.</summary>
        void PushBossResult(int gameType, int resultType, int bossHp, string grade = null, long damage = 0)
        {
            Connect();
            // The panel shown before the push is kept so WaitBossPanel can tell the new one from
            // it.
            var shown = G.Do(() => EngineHost.Find(Boss));
            G.Do(() =>
            {
                CacheData.Inst.SetCardGameType(gameType);
                // Day boss 102 is the boss whose data the grade and reward tables below read.
                GameData.Inst.ClubDayBossID = 102;
                // The own player is matched by the account "me", the first entry in Players.
                GameData.Inst.UserPlayerData.Account = "me";
                PacketHandlerEvent.Trigger("table|result", Newtonsoft.Json.Linq.JObject.FromObject(new
                {
                    Players = new object[]
                    {
                        new { Account = "me", ResultType = resultType, StatisticsTotalDmgAtkValue = damage,
                              ClubDailyBoss = grade == null ? null : new { Grade = grade }, Awards = new[] { new { ItemName = "社團獎章", Count = 30 } } },
                        new { Account = "boss", HP = bossHp },
                    },
                }));
            });
            WaitBossPanel(shown);
        }

        [Fact]
        public void G5_G4_ClubDayBossFightEndsInItsResultPanel_GradeButtonOpensTheGradeTable()
        {
            var account = G.LoginAsGuest();
            G.Do(() =>
            {
                CacheData.Inst.SetCardGameType(0);
                // Ready with game type 6, the club day boss type that PushBossResult also uses.
                GameRequestEvent.Trigger(GameRequestEventType.Ready, 6);
            });
            GameServer.BattleTable table = null;
            // Finds this account's table on the server, under the lock that guards the tables.
            Assert.True(G.RunUntil(() => { lock (GameServer.Tables) return (table = GameServer.Tables.Values.SingleOrDefault(t => t.User.Account == account)) != null; }));
            // the battle asks for the table's snapshot: the game type and the club's day boss (data), its monster's HP
            G.Do(() => GameRequestEvent.Trigger(GameRequestEventType.Reset));
            Assert.True(G.RunUntil(() => CacheData.Inst.GetCardGameType() == 6));
            Assert.Equal(102, G.Do(() => GameData.Inst.ClubDayBossID));
            Assert.Equal(2000f, table.Bot.MaxHP);
            // the test leaves the boss a sliver; one skill knocks it out: grade S, the boss's medals for S
            table.Bot.HP = 100;
            table.Bot.Shield = 0;
            var shown = G.Do(() => EngineHost.Find(Boss));
            G.Do(() => GameRequestEvent.Trigger(GameRequestEventType.ReleaseSkill, 102));
            WaitBossPanel(shown);
            Assert.Equal("困難 首領討伐結果", G.Text(Box + "txt_ResultBoxTitle"));
            Assert.Equal("icon_ClubBossRank_S", G.Do(() => Sprite(Daily + "img_ChallengeRankBox/img_ChallengeRankBadge")));
            // the entrance rolls the HP left down from 100%, then counts the rewards up
            Assert.Equal("100%", G.Text(Daily + "txt_ChallengeResultHpValue"));
            G.Run(2f);
            Assert.Equal("0%", G.Text(Daily + "txt_ChallengeResultHpValue"));
            Assert.Equal("社團獎章", G.Text(Award + "txt_Name"));
            // x40 is the S reward for this difficulty, matching row 1, column 3 of the grade table
            // below.
            Assert.Equal("x40", G.Text(Award + "txt_Count"));
            Assert.True(G.Do(() => EngineHost.Find(Boss + "/ScaledContentWrapper/fx_ConfettiBack").GetComponent<RewardConfettiGraphic>().IsPlaying));

            // the grade button opens the grade table: the boss's difficulty (困難, column 3) and grade S (row 1) lit
            Assert.True(G.Tap(Daily + "img_ChallengeRankBox/img_GradeInfo"));
            // The blank-tap hint is hidden while the grade table is open and returns once it
            // closes.
            Assert.Null(G.Text(Boss + "/txt_Black"));
            G.Do(() =>
            {
                Text Cell(int row, int col) => EngineHost.Find(Popup + $"GradeRewardRow_{row}/txt_Col{col}").GetComponent<Text>();
                Assert.Equal(new[] { "評級", "剩餘血量", "普通", "困難", "地獄" }, Enumerable.Range(0, 5).Select(c => Cell(0, c).text));
                // rows: ranks 4,3,2,1,0
                Assert.Equal(new[] { "S", "A", "B", "C", "未達成" }, Enumerable.Range(1, 5).Select(r => Cell(r, 0).text));
                Assert.Equal(new[] { "0%", "≤ 25%", "≤ 50%", "≤ 75%", "> 75%" }, Enumerable.Range(1, 5).Select(r => Cell(r, 1).text));
                Assert.Equal(new[] { "×40", "×30", "×20", "×10", "—" }, Enumerable.Range(1, 5).Select(r => Cell(r, 3).text));
                // Only the boss's difficulty header is orange. Its S cell is white with an
                // outline, other columns of the S row keep another colour, and the next row of the
                // column has no outline.
                Assert.Equal((Color)Orange, Cell(0, 3).color);
                Assert.Equal(Color.white, Cell(1, 3).color);
                Assert.True(Cell(1, 3).GetComponent<BoxOutline>().enabled);
                Assert.NotEqual(Color.white, Cell(1, 2).color);
                Assert.False(Cell(2, 3).GetComponent<BoxOutline>().enabled);
                Assert.Equal(197f, EngineHost.Find(Popup + "GradeRewardRow_1/img_RowColumn").GetComponent<RectTransform>().anchoredPosition.x);
            });
            Assert.True(G.Tap(Popup + "btn_GradeRewardClose"));
            Assert.Null(G.Text(Popup + "txt_GradeRewardTitle"));
            Assert.Equal("點擊空白處關閉", G.Text(Boss + "/txt_Black"));
            // a tap on the blank closes the page
            Assert.True(G.Tap(Boss + "/BackgroundClose"));
            G.Run(0.1f);
            // A frame after the tap, the result canvas is gone.
            Assert.Null(G.Do(() => EngineHost.Find(Boss)));
        }

        [Fact]
        public void G5_RankFromHpLeftOrServerGrade_UnrankedShowsRequirementWithoutRewards_WeekBossShowsDamage()
        {
            // no grade from the server: 28% of the boss's HP left → B, on the gauge once the roll ends
            PushBossResult(6, 0, 560);
            // By 1.3 s the HP roll has ended.
            G.Run(1.3f);
            G.Do(() =>
            {
                var gauge = EngineHost.Find(Daily + "HpGauge").transform;
                Assert.Equal(new[] { "C", "B", "A", "S" }, Enumerable.Range(0, 4).Select(i => gauge.Find("txt_HpGrade" + i).GetComponent<Text>().text));
                // 560 of 2000 is 28% left, so the fill is 548 × 0.28 wide. 28% lies above 25% and
                // within 50%, which is rank B.
                Assert.Equal(548f * 0.28f, ((RectTransform)gauge.Find("img_HpFill")).sizeDelta.x, 2);
                // The B label (index 1) takes the reached-grade colour.
                Assert.Equal(new Color32(244, 156, 34, 255), (Color32)gauge.Find("txt_HpGrade1").GetComponent<Text>().color);
                Assert.Equal("icon_ClubBossRank_B", Sprite(Daily + "img_ChallengeRankBox/img_ChallengeRankBadge"));
            });
            Assert.Equal("剩餘血量", G.Text(Daily + "txt_ChallengeResultDetail"));
            Assert.Equal("28%", G.Text(Daily + "txt_ChallengeResultHpValue"));
            // the server's grade counts over the HP left
            PushBossResult(6, 0, 1800, "a");
            Assert.Equal("icon_ClubBossRank_A", G.Do(() => Sprite(Daily + "img_ChallengeRankBox/img_ChallengeRankBadge")));
            Assert.Null(G.Text(Daily + "txt_ChallengeResultUnreached"));
            // 90% left, no grade: the requirement, and no reward card though the result carries one
            PushBossResult(6, 0, 1800);
            Assert.Equal("未達成", G.Text(Daily + "txt_ChallengeResultUnreached"));
            Assert.Equal("評級達 C 以上才可獲得獎勵", G.Text(Boss + "/ScaledContentWrapper/FxContainer/txt_RewardRequirement"));
            Assert.Null(G.Text(Award + "txt_Count"));
            // week boss: the damage rolls up, no grade badge
            PushBossResult(7, 1, 0, damage: 1234567);
            G.Run(1.5f);
            Assert.Equal("週王討伐結果", G.Text(Box + "txt_ResultBoxTitle"));
            Assert.Equal("1,234,567", G.Text(Daily + "txt_WeekDamageValue"));
            Assert.Null(G.Do(() => EngineHost.Find(Daily + "img_ChallengeRankBox")));
            G.Tap(Boss + "/BackgroundClose");
        }

        [Fact]
        public void H9_ResultPanelShapesFillTheirRects()
        {
            // Result type 1 with 28% left gives a panel whose grade info button opens the table
            // checked below.
            PushBossResult(6, 1, 560);
            Assert.True(G.Tap(Daily + "img_ChallengeRankBox/img_GradeInfo"));
            // A frame lets the shapes build their meshes before lastVertices is read.
            G.Run(0.1f);
            G.Do(() =>
            {
                ResultShapeGraphic Shape(string path) => EngineHost.Find(path).GetComponent<ResultShapeGraphic>();
                List<Vector3> V(ResultShapeGraphic s) => s.lastVertices.Select(v => v.position).ToList();
                // circle: the centre and 40 points on the 41-wide info ring
                var ring = V(Shape(Daily + "img_ChallengeRankBox/img_GradeInfo"));
                // The ring has 41 vertices: the centre plus 40 points, each 20.5 from it, half the
                // 41 width.
                Assert.Equal(41, ring.Count);
                Assert.All(ring.Skip(1), p => Assert.Equal(20.5f, (p - ring[0]).magnitude, 3));
                // triangle up: the marker's bottom corners and top centre
                var marker = Shape(Daily + "HpGauge/img_HpMarker");
                var r = marker.rectTransform.rect;
                Assert.Equal(new[] { new Vector3(r.xMin, r.yMin), new Vector3(r.xMax, r.yMin), new Vector3(r.center.x, r.yMax) }, V(marker));
                // rounded on the right only: the centre, two 9-point arcs, two square corners
                Assert.Equal(21, V(Shape(Daily + "HpGauge/img_HpUnrankedZone")).Count);
                // chamfer: eight points, the row card's corners cut by 14
                var card = V(Shape(Popup + "GradeRewardRow_1/img_RowCard"));
                // There are eight points. The first lies 14 in from a corner along x.
                Assert.Equal(8, card.Count);
                Assert.Equal(new Vector3(-433f + 14f, -58f), card[0]);
            });
            G.Tap(Boss + "/BackgroundClose");
        }

        /// <summary>
        /// Race builds a fixed result: 1200 m of match against 1500 of contribution, rank 5 to 2
        /// marked as changed, a refunded run, RunsLeft −1, and valid.
        /// </summary>
        static ClubRaceGroupResult Race(int outcome) => new ClubRaceGroupResult
        {
            Outcome = outcome, Pace = 2, MatchM = 1200, ContribDelta = 1500, RoundNetBefore = 3000, RoundNetAfter = 4200,
            RoundContribAfter = 9000, ClubRankBefore = 5, ClubRankAfter = 2, IsRankChanged = true, RunsLeft = -1, IsValid = true, RunRefunded = true,
        };

        const string RaceView = "CanvasClubRaceGroupResult/", RacePanel = RaceView + "ResultFraction/img_OverBackground1/race_ResultSummary/";

        /// <summary>
        /// The result goes straight to the packet handler under the comment's target key, as if
        /// from the server.
        /// </summary>
        void PushRace(ClubRaceGroupResult r) => G.Do(() => PacketHandlerEvent.Trigger(ClubRaceGroupResultComment.Target, Newtonsoft.Json.Linq.JObject.FromObject(r)));

        [Fact]
        public void G6_RaceGroupTableEndsInTheServersResultShownInItsSummary()
        {
            var account = G.LoginAsGuest();
            G.Do(() => GameRequestEvent.Trigger(GameRequestEventType.Ready));
            GameServer.BattleTable table = null;
            Assert.True(G.RunUntil(() => { lock (GameServer.Tables) return (table = GameServer.Tables.Values.SingleOrDefault(t => t.User.Account == account)) != null; }));
            // the test makes the server's table a club race-group one; one skill knocks the bot out
            table.MatchType = GameServer.RaceGroupMatchType;
            table.Bot.HP = 100;
            table.Bot.Shield = 0;
            G.Do(() => GameRequestEvent.Trigger(GameRequestEventType.ReleaseSkill, 102));
            Assert.True(G.RunUntil(() => EngineHost.Find(RacePanel + "race_val_0") != null));
            // a win: the data's 1200 m, all of it for the club; 1200 net passes the group's 800 → rank 4 to 3; 2 of 3 runs left
            Assert.Equal("0m → 1,200m", G.Text(RacePanel + "race_val_2"));
            Assert.Equal("2 次", G.Text(RacePanel + "race_runs_left"));
            Assert.Equal("ClubRaceMedal x10", G.Text(RaceView + "ResultAward/txt_Awards"));
            // The rank change appears after 0.7 s.
            G.Run(0.7f);
            Assert.Equal("▲1", G.Text(RacePanel + "race_rank_change"));
            G.Do(() => EngineHost.Tap(RaceView + "Button_Close"));
            // Once closed, the summary's values are gone.
            Assert.Null(G.Text(RacePanel + "race_val_0"));
        }

        [Fact]
        public void G6_RaceSummaryShowsPaceMetricsNotesAndRankChange()
        {
            PushRace(Race(5));
            G.Do(() =>
            {
                // ShowingCount counts open summaries, and one push opens one.
                Assert.Equal(1, ClubRaceGroupResultSummary.ShowingCount);
                var panel = EngineHost.Find(RacePanel).transform;
                string T(string n) => panel.Find(n).GetComponent<Text>().text;
                // Pace 2 with outcome 5 reads as a win, followed by the match's 1,200 m.
                Assert.Equal("疾驰・胜 +1,200m", T("race_pace"));
                Assert.Equal(new[] { "+1,200m", "+1,500m", "3,000m → 4,200m", "9,000m" }, Enumerable.Range(0, 4).Select(i => T("race_val_" + i)));
                // A RunsLeft of −1 is shown as 0.
                Assert.Equal("0 次", T("race_runs_left"));
                Assert.Equal("第 5 名", T("race_rank"));
                // The rank change stays hidden until the rank has rolled.
                Assert.False(panel.Find("race_rank_change").gameObject.activeSelf);
                Assert.True(panel.Find("race_entry/race_entry_check").gameObject.activeSelf);
                // The notes are the outcome-5 note, the refund note, and the floor note. The floor
                // note shows because ContribDelta 1500 differs from MatchM 1200.
                Assert.Equal(new[] { "对手弃赛，本局按胜计", "本局次数已退还", "贡献已按每日保底计算" },
                    Enumerable.Range(0, 3).Select(i => T("race_note_" + i)));
                // three one-line notes: 524 + 3 × 31 + 58
                Assert.Equal(675f, ((RectTransform)panel).sizeDelta.y);
            });
            G.Run(0.7f);
            Assert.Equal("第 2 名", G.Text(RacePanel + "race_rank"));
            // The rank rolls from 5 to 2, so the change reads ▲3 (5 − 2).
            Assert.Equal("▲3", G.Text(RacePanel + "race_rank_change"));
            ClubRaceGroupResult received = null;
            G.Do(() => EngineHost.Find(RaceView).GetComponent<ClubRaceGroupResultSummary>().ResultReceived += r => received = r);
            var plain = Race(1);
            // Making the contribution equal to the match, with no refund and no rank change,
            // leaves no notes at all.
            plain.ContribDelta = plain.MatchM;
            plain.RunRefunded = false;
            plain.IsRankChanged = false;
            PushRace(plain);
            G.Do(() =>
            {
                var panel = EngineHost.Find(RacePanel).transform;
                Assert.Equal(1200, received.MatchM);
                Assert.Same(received, CacheData.Inst.ClubRaceGroupResult);
                // A second push reuses the open summary, so the count stays at 1.
                Assert.Equal(1, ClubRaceGroupResultSummary.ShowingCount);
                // With no notes the panel is 517 high and the note line is hidden.
                Assert.Equal(517f, ((RectTransform)panel).sizeDelta.y);
                Assert.False(panel.Find("race_line_note").gameObject.activeSelf);
                Assert.False(panel.Find("race_note_0").gameObject.activeSelf);
                EngineHost.Tap(RaceView + "Button_Close");
                // Closing the summary brings the count back to 0 and hides the panel.
                Assert.Equal(0, ClubRaceGroupResultSummary.ShowingCount);
                Assert.False(panel.gameObject.activeSelf);
            });
        }

        [Fact]
        public void G6_OutcomeNotesRankTextAndMedalAward()
        {
            G.Do(() =>
            {
                // Of outcomes 1 to 7, only 4, 5 and 6 have notes.
                Assert.Equal(new[] { null, null, null, "对手缺席，本局按胜计，不消耗次数", "对手弃赛，本局按胜计", "你已弃赛，本局按负计", null },
                    Enumerable.Range(1, 7).Select(ClubRaceGroupResultSummary.OutcomeNote));
                // Race(4) and Race(6) both set RunRefunded, yet only 6 shows the refund note.
                Assert.False(ClubRaceGroupResultSummary.ShowRefundedNote(Race(4)));
                Assert.True(ClubRaceGroupResultSummary.ShowRefundedNote(Race(6)));
                Assert.Null(ClubRaceGroupResultSummary.PaceLine(Race(4)));
                Assert.Equal("疾驰・负 +1,200m", ClubRaceGroupResultSummary.PaceLine(Race(6)));
                // Rank 0 reads as "--".
                Assert.Equal("--", ClubRaceGroupResultSummary.RankText(0));
                Assert.Equal("第 1 名", ClubRaceGroupResultSummary.RankText(1));
                var awards = new List<ResultAward>();
                var race = Race(1);
                // Race(1) sets no MedalAdd, so nothing is appended.
                Assert.False(ClubRaceGroupResultSummary.AppendMedalAward(awards, race));
                race.MedalAdd = 3000000000;
                // 3,000,000,000 is above int.MaxValue, so the amount is capped at int.MaxValue.
                Assert.True(ClubRaceGroupResultSummary.AppendMedalAward(awards, race));
                // A second call appends nothing, so awards keeps a single entry.
                Assert.False(ClubRaceGroupResultSummary.AppendMedalAward(awards, race));
                Assert.Equal(int.MaxValue, Assert.Single(awards).Amount);
            });
        }

        [Fact]
        public void G4_GradeThresholdsFollowRemainingHp()
        {
            G.Do(() =>
            {
                // thresholds 75% / 50% / 25% / 0% → ranks 1..4; hp rounds up so a sliver never counts as 0
                Assert.Equal(new[] { 0, 1, 1, 2, 3, 3, 4, 0 }, new[] { 7501L, 7500, 5001, 5000, 2500, 1, 0, -1 }.Select(hp => SocietiesBossDefine.GradeOf(hp, 10000, true)));
                // With the last argument false, 1 of 100000 gives 4, so that tiny remainder counts
                // as none left.
                Assert.Equal(4, SocietiesBossDefine.GradeOf(1, 100000, false));
                // A maximum HP of 0 gives grade 0.
                Assert.Equal(0, SocietiesBossDefine.GradeOf(10, 0, true));
                // Rank letters match regardless of case. "D" and null give 0.
                Assert.Equal(new[] { 4, 3, 2, 1, 0, 0 }, new[] { "S", "a", "B", "C", "D", null }.Select(SocietiesBossDefine.RankOf));
                // 1 of 1000 is 0.1%, rounded up to 1. A maximum of 0 gives −1.
                Assert.Equal(1, SocietiesBossDefine.HpLeftPercent(1, 1000));
                Assert.Equal(-1, SocietiesBossDefine.HpLeftPercent(1, 0));
                // Boss 999 yields "—" for this cell.
                Assert.Equal("—", SocietiesBossDefine.RewardCellText(SocietiesBossDefine.RewardMatrixOfDayBoss(999), 0, 1));
            });
        }
    }
}
