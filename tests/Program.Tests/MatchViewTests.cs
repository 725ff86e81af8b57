/*
 * Checks what the match screen, the battle background and single-line text sizing show, all driven
 * through the shared game fixture. Each fight test first leaves any table so it starts from the
 * lobby. Shared settings, such as the server's match delay, the equipped title and the QA scene
 * override, are put back in finally blocks, because every class in the "Game" collection runs on
 * one game. UI objects are found by their hierarchy path, so renaming a canvas child breaks these
 * checks.
 */
using QUAMEDOR;
using UnityEngine;
using UnityEngine.UI;
using Utility;
using Xunit;

namespace ProgramTests
{
    [Collection("Game")]
    public class MatchViewTests
    {
        readonly GameFixture G;
        public MatchViewTests(GameFixture g) => G = g;

        /// <summary>
        /// Active is true only when EngineHost.Find returns an object for the path.
        /// </summary>
        static bool Active(string path) => EngineHost.Find(path) != null;

        [Fact]
        public void H10_MatchScreenShowsBothPlayersBeforeTheFight_TheFightClosesIt()
        {
            G.LeaveTable();
            // The two prefixes select the player's own panel and the opponent's panel on the same
            // match canvas.
            const string me = "CanvasFightMatchCharacter/MatchPlayerInfo_1p/", rival = "CanvasFightMatchCharacter/MatchPlayerInfo_2p/";
            G.Do(() => ClientSend.Inst.AcademyTitleEquip(101));
            Assert.True(G.RunUntil(() => CacheData.Inst.SelfInfo.TitleID == 101));
            // A one-second match delay keeps the match screen up long enough for the checks below.
            // It is set back to 0 in finally so later tests are not slowed.
            GameServer.MatchMs = 1000;
            try
            {
                // a ranked ready, as the lobby's mode sets it: the server matches a bot and opens the table a second later
                G.Do(() =>
                {
                    CacheData.Inst.SetCardGameType((int)ECardGameType.EGT_TOURNAMENT_NORMAL);
                    GameRequestEvent.Trigger(GameRequestEventType.Ready, (int)ECardGameType.EGT_TOURNAMENT_NORMAL);
                });
                // The rival's name turning to "Bot" is the sign that the server's match reply has
                // been applied. The room data read next is only meaningful after it.
                Assert.True(G.RunUntil(() => Txt(rival + "txt_name") == "Bot"));
                Assert.Equal(NowPosition.MatchFight, G.Do(() => CacheData.Inst.GetNowPosition()));
                var room = G.Do(() => CacheData.Inst.RoomNormalMatch.Players);
                Assert.StartsWith("guest-", G.Text(me + "txt_name"));
                // Scores go through the same formatter the screen uses, so the check follows the
                // room data rather than a fixed text.
                Assert.Equal(ScoreFormatter.Format(room[0].Score), G.Text(me + "img_Info_rank_bar/txt_Score"));
                Assert.Equal(ScoreFormatter.Format(room[1].Score), G.Text(rival + "img_Info_rank_bar/txt_Score"));
                // the title shows as its badge; only the player's own match effect plays
                Assert.True(G.RunUntil(() => EngineHost.Find(me + "img_TitleBadge")?.GetComponent<Image>().sprite?.name == "system_title_frame_101"));
                // The badge object exists only on the player's own panel, because only the player
                // equipped title 101.
                Assert.False(G.Do(() => Active(rival + "img_TitleBadge")));
                Assert.True(G.Do(() => Active(me + "spine_matchEffect") && !Active(rival + "spine_matchEffect")));
                // the table opens; its snapshot applied, the fight is on and the match screen closed
                Assert.True(G.RunUntil(() => !Active("CanvasFightMatchCharacter")));
                // Once the match canvas is gone, both the position and the game type must be those
                // of the ranked fight that was readied.
                Assert.Equal((NowPosition.Game, (int)ECardGameType.EGT_TOURNAMENT_NORMAL), G.Do(() => (CacheData.Inst.GetNowPosition(), CacheData.Inst.GetCardGameType())));
                Assert.Equal("Bot", G.Text("CanvasCharacterEnemy/Player/txt_Name"));
            }
            finally
            {
                GameServer.MatchMs = 0;
                G.LeaveTable();
                // Title 0 unequips the title so later tests see a player without a badge.
                G.Do(() => ClientSend.Inst.AcademyTitleEquip(0));
            }
        }

        [Fact]
        public void H2_I2_BattleBackgroundIsTheScenes_TheQAOverrideWins()
        {
            const string bg = "CanvasGameBackground/img_Background";
            G.LeaveTable();
            // the QA robot entry after picking the boss_a scene: its fight shows that background, not the table's scene
            const string menu = "CanvasQA/Menu/Scroll/MenuLayout/";
            G.Do(() => LobbyEvent.Trigger(LobbyEventType.ShowQA));
            G.Tap(menu + "Button_Category_戰鬥");
            G.Tap(menu + "Button_BattleScene");
            try
            {
                // The assertion fails if the row cannot be tapped.
                Assert.True(G.Tap("CanvasQA/BattleSceneFrame/Panel/Scroll/Viewport/Content/Row_3"));
                G.Tap("CanvasQA/BattleSceneFrame/Panel/Button_Close");
                Assert.True(G.Tap(menu + "Button_Robot"));
                // The background is polled because it changes only after the robot fight has
                // opened.
                Assert.True(G.RunUntil(() => EngineHost.Find(bg)?.GetComponent<Image>().sprite?.name == "bg_boss_a"));
            }
            finally { G.Do(() => GameBackgroundEvent.OverrideSceneID = 0); }

            // no override: the table's scene
            G.LeaveTable();
            // Ready with game type 1 and no override shows the table's own scene, which is
            // expected to be bg_1001.
            G.Do(() => GameRequestEvent.Trigger(GameRequestEventType.Ready, 1));
            Assert.True(G.RunUntil(() => EngineHost.Find(bg)?.GetComponent<Image>().sprite?.name == "bg_1001"));
            G.LeaveTable();
        }

        /// <summary>
        /// Txt returns null instead of throwing when the object or its Text is missing, so RunUntil
        /// can poll it before the screen exists.
        /// </summary>
        static string Txt(string path) => EngineHost.Find(path)?.GetComponent<Text>()?.text;

        [Fact]
        public void H10_SingleLineShrinksThenEllipsizes()
        {
            G.Do(() =>
            {
                var text = new GameObject("t", typeof(RectTransform)).AddComponent<Text>();
                text.rectTransform.sizeDelta = new Vector2(100, 30);
                // The box is 100×30 and the font may range from 20 down to 10. Twelve letters fit
                // by shrinking below 20, so the text stays whole.
                LegacyTextSingleLine.Set(text, "abcdefghijkl", 20, 10);
                Assert.True(text.fontSize < 20 && text.preferredWidth <= 100);
                Assert.Equal("abcdefghijkl", text.text);
                // Sixty x's are still too wide at the minimum size of 10, so the font stops at 10
                // and the text is cut to end in an ellipsis.
                LegacyTextSingleLine.Set(text, new string('x', 60), 20, 10);
                Assert.Equal(10, text.fontSize);
                Assert.EndsWith("…", text.text);
                // The object is made only for this test and destroyed inside the same call.
                Object.Destroy(text.gameObject);
            });
        }
    }
}
