using UnityEngine;
using UnityEngine.UI;
using Utility;
using Utility.Localization;
using Xunit;

namespace ProgramTests
{
    [Collection("Game")]
    public class MatchViewTests
    {
        readonly GameFixture G;
        public MatchViewTests(GameFixture g) => G = g;

        [Fact]
        public void H10_MatchViewShowsNameScoreSeasonTitleAndEffect_ResetClears()
        {
            var actor = G.Do(() =>
            {
                CacheData.Inst.SetCardGameType((int)ECardGameType.EGT_TOURNAMENT_NORMAL);
                var go = Object.Instantiate(UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<GameObject>("MatchPlayerInfo").WaitForCompletion());
                go.name = "MatchPlayerInfo";
                var a = go.GetComponent<MatchPlayerInfoActor>();
                a.InitializeUI();
                a.SetNickName("Rival");
                a.SetScore(12345);
                a.SetTitle(1);
                a.SetMatchEffect(1);
                return a;
            });
            G.Run(0.2f);
            Assert.Equal("Rival", G.Text("MatchPlayerInfo/txt_name"));
            Assert.Equal("12,345", G.Text("MatchPlayerInfo/img_Info_rank_bar/txt_Score"));
            Assert.Equal(G.Do(() => LocalizationMGR.Inst.GetLocalizedString("season_title_1")), G.Text("MatchPlayerInfo/txt_title"));
            Assert.True(G.Do(() => actor.transform.Find("spine_matchEffect").gameObject.activeSelf));
            G.Do(() => actor.Reset());
            Assert.Equal("? ? ? ? ?", G.Text("MatchPlayerInfo/txt_name"));
            Assert.Null(G.Do(() => EngineHost.Find("MatchPlayerInfo/txt_title")));
            Assert.False(G.Do(() => actor.transform.Find("spine_matchEffect").gameObject.activeSelf));
            G.Do(() => Object.Destroy(actor.gameObject));
        }

        [Fact]
        public void H10_SingleLineShrinksThenEllipsizes()
        {
            G.Do(() =>
            {
                var text = new GameObject("t", typeof(RectTransform)).AddComponent<Text>();
                text.rectTransform.sizeDelta = new Vector2(100, 30);
                LegacyTextSingleLine.Set(text, "abcdefghijkl", 20, 10);
                Assert.True(text.fontSize < 20 && text.preferredWidth <= 100);
                Assert.Equal("abcdefghijkl", text.text);
                LegacyTextSingleLine.Set(text, new string('x', 60), 20, 10);
                Assert.Equal(10, text.fontSize);
                Assert.EndsWith("…", text.text);
                Object.Destroy(text.gameObject);
            });
        }
    }
}
