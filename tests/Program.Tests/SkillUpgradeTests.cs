/*
 * Tests the student skill upgrade effect: its result overlay, the captured card image, rarity
 * fallback, rapid continuation of one skill, and the rules for refusing a presentation. Open seeds
 * the character level and character tables, builds a panel with a canvas and one card cell, and
 * creates the effect under it with the view prefab and the R, SR and SSR card prefabs. Up builds a
 * result with fixed character, name, experience and effect values. Close destroys the panel and
 * the view with it. The class is itself a listener for CharacterLevelUpEvent and counts calls in
 * levelUps, so a test can check the event fires exactly once.
 */
using System.Linq;
using ESP.SkillUpgradeV24;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Utility;
using Utility.Event;
using Utility.Singleton;
using Xunit;

namespace ProgramTests
{
    [Collection("Game")]
    public class SkillUpgradeTests : IEventListener<CharacterLevelUpEvent>
    {
        readonly GameFixture G;
        /// <summary>
        /// levelUps changes only while the instance is subscribed, which one test does and then
        /// undoes.
        /// </summary>
        int levelUps;
        public SkillUpgradeTests(GameFixture g) => G = g;
        void IEventListener<CharacterLevelUpEvent>.OnEventTrigger(CharacterLevelUpEvent e) => levelUps++;

        static GameObject Load(string key) => Addressables.LoadAssetAsync<GameObject>(key).WaitForCompletion();

        // 學生技能畫面的做法：在面板下建立演出，給三種稀有度的卡片預制體
        (StudentSkillUpgradeFx fx, SkillUpgradeV24View view, RectTransform cell) Open(bool panelActive = true) => G.Do(() =>
        {
            // Levels 1 to 5 need 100, 120, 150, 200 and 0 exp, with HP from 1000 to 1400. Any
            // level outside 1..5 is not in the table.
            Singleton<CharacterLevelTable>.Inst.SaveData("[" + string.Join(",", new[] { 100, 120, 150, 200, 0 }
                .Select((exp, i) => $"{{\"CHARACTERS_ID\":101,\"LEVEL\":{i + 1},\"EXP\":{exp},\"HP\":{1000 + i * 100}}}")) + "]");
            Singleton<CharacterTable>.Inst.SaveData("[{\"CHARACTERS_ID\":101,\"CHARACTERS_NAME_ID\":\"330\"}]");
            var panel = new GameObject("StudentSkillPanel", typeof(RectTransform));
            panel.AddComponent<Canvas>();
            // With panelActive false the view starts inactive, which lets a test capture a card
            // before the view is ready.
            panel.SetActive(panelActive);
            // The cell is the on-screen card that CaptureCard copies.
            var cell = (RectTransform)Object.Instantiate(Load("StudentSkillCardR"), panel.transform, false).transform;
            var fx = StudentSkillUpgradeFx.Create(Load("SkillUpgradeV24View"), (RectTransform)panel.transform, 0,
                Load("StudentSkillCardR"), Load("StudentSkillCardSR"), Load("StudentSkillCardSSR"));
            // The view is looked up including inactive objects, so it is found even when the panel
            // starts inactive.
            return (fx, panel.GetComponentInChildren<SkillUpgradeV24View>(true), cell);
        });

        /// <summary>
        /// The defaults describe a one-level SR upgrade with the character level unchanged.
        /// Before-exp 40 and after-exp 10 are fixed.
        /// </summary>
        static StudentSkillUpgradeFx.Result Up(int skill, int from, int to, string rarity = "SR", int beforeLevel = 1, int afterLevel = 1, string desc = "") => new StudentSkillUpgradeFx.Result
        {
            CharacterID = 101, SkillID = skill, SkillName = "Fire", Rarity = rarity, FromLevel = from, ToLevel = to, MaxSkillLevel = 5,
            BeforeCharacterLevel = beforeLevel, BeforeCharacterExp = 40, AfterCharacterLevel = afterLevel, AfterCharacterExp = 10,
            EffectLabel = "DMG", EffectBefore = "10%", EffectAfter = "12%", DescriptionRichText = desc,
        };

        /// <summary>
        /// The view's parent is the panel, so this removes everything Open built.
        /// </summary>
        void Close(SkillUpgradeV24View view) => G.Do(() => Object.Destroy(view.transform.parent.gameObject));

        [Fact]
        public void H11_QALevelUpReplyPlaysTheOverlayOnTheStudentSkillScreen()
        {
            G.LoginAsGuest();
            const string Layout = "CanvasQA/Menu/Scroll/MenuLayout/", Main = "CanvasStudentSkill/SkillUpgradeV24View(Clone)/content/main/";
            // QA 的學員技能入口開技能頁，再由 QA 升級入口把每個角色的技能升到最高
            foreach (var entry in new[] { "Button_StudentSkill", "Button_LevelUp" })
            {
                // QA is opened again before each entry, because opening an entry hides the menu.
                G.Do(() => LobbyEvent.Trigger(LobbyEventType.ShowQA));
                Assert.True(G.Do(() => EngineHost.Tap(Layout + "Button_Category_角色／帳號") && EngineHost.Tap(Layout + entry)));
            }
            Assert.True(G.Do(() => EngineHost.Tap("CanvasQA/Panel_LevelUp/Button_LevelUp")));
            // 回覆：角色 1 的技能 1001 由 1 升到表內最高的 2（1002 只有 1 級，不演出）
            Assert.True(G.RunUntil(() => EngineHost.Find(Main + "txt_Level") != null));
            Assert.Equal("Lv.1 → Lv.2", G.Text(Main + "txt_Level"));
            Assert.Equal("120 → 150", G.Text(Main + "txt_Effect"));
            Assert.Contains("<color=#6BFF8C>150</color>", G.Text(Main + "txt_Description"));
            // After 1.8 s the overlay has closed and its text is gone.
            G.Run(1.8f);
            Assert.Null(G.Do(() => EngineHost.Find(Main + "txt_Level")));
            G.Do(() => EngineHost.Tap("CanvasStudentSkill/Button_Close"));
        }

        [Fact]
        public void Present_CapturedCardAndExperience_CharacterLevelUpFiresOnceAfterClose()
        {
            var (fx, view, cell) = Open();
            G.Do(() => EventMGR.Subscribe<CharacterLevelUpEvent>(this));
            Assert.True(G.Do(() => fx.CaptureCard(101, 7, "SR", cell)));
            // Going from level 1 with 40 exp to level 2 with 10 exp adds 100 − 40 = 60 to finish
            // level 1, plus 10, which is the 70 the bar adds.
            Assert.True(G.Do(() => fx.Present(Up(7, 2, 3, afterLevel: 2))));
            G.Run(0.1f);
            // 卡面換成擷取的 RenderTexture，外框隱藏；經驗 +70（10 − 40 + 100）升到 Lv.2
            Assert.Equal("SkillUpgradeFxCard", G.Do(() => view.main.graphic.icon.name));
            Assert.True(G.Do(() => view.main.graphic.hideFrame));
            Assert.Equal("Lv.2", G.Do(() => view.experienceBar.level.text));
            // 擷取用的根節點兩幀後移除
            Assert.Null(G.Do(() => GameObject.Find("SkillUpgradeFxCardCapture")));
            // The overlay closes after this run, and the level-up event is checked only after
            // that.
            G.Run(1.7f);
            Assert.False(G.Do(() => view.content.activeSelf));
            Assert.True(G.RunUntil(() => levelUps > 0));
            // The extra run shows that no second event follows.
            G.Run(0.1f);
            Assert.Equal(1, levelUps);
            // Unsubscribing and disposing keep this instance from counting events in later tests.
            G.Do(() => { EventMGR.UnSubscribe<CharacterLevelUpEvent>(this); fx.Dispose(); });
            Close(view);
        }

        [Fact]
        public void HighlightChangedNumbers_PairsNumbersByPosition()
        {
            // Numbers are paired in order. 10 against 12 differs, so only 12 is wrapped, and 3 is
            // left alone. "10" against "10.0" counts as a change, because the texts differ.
            Assert.Equal("Deal <color=#6BFF8C>12</color>% for 3 s", StudentSkillUpgradeFx.HighlightChangedNumbers("Deal 10% for 3 s", "Deal 12% for 3 s"));
            Assert.Equal("<color=#6BFF8C>10.0</color> / 5", StudentSkillUpgradeFx.HighlightChangedNumbers("10 / 5", "10.0 / 5"));
            // 數字個數不同、沒有前值、沒有後值
            Assert.Equal("12% for 3 s, 2 hits", StudentSkillUpgradeFx.HighlightChangedNumbers("10% for 3 s", "12% for 3 s, 2 hits"));
            Assert.Equal("12%", StudentSkillUpgradeFx.HighlightChangedNumbers("", "12%"));
            Assert.Equal("", StudentSkillUpgradeFx.HighlightChangedNumbers("10%", null));
        }

        [Fact]
        public void Rarity_PicksCardPrefabAndSessionRarity_UnknownIsR()
        {
            var (fx, view, cell) = Open();
            // "UR" and null match no card prefab and fall back to R. Each row uses its own skill,
            // so every Present starts anew rather than continuing the last one.
            foreach (var (rarity, expected, skill) in new[] { ("SSR", "SSR", 1), ("SR", "SR", 2), ("UR", "R", 3), (null, "R", 4) })
            {
                string card = G.Do(() =>
                {
                    fx.CaptureCard(101, skill, rarity, cell);
                    // The capture root's first child is the card cloned from the prefab for that
                    // rarity.
                    return GameObject.Find("SkillUpgradeFxCardCapture").transform.GetChild(0).name;
                });
                Assert.Equal($"StudentSkillCard{expected}(Clone)", card);
                Assert.True(G.Do(() => fx.Present(Up(skill, 1, 2, rarity))));
                Assert.Equal($"Fire [{expected}]", G.Do(() => view.main.title.text));
            }
            // Cancel ends the last presentation before the panel is destroyed.
            G.Do(() => fx.Cancel());
            Close(view);
        }

        [Fact]
        public void Present_ContinuesSameSkillRapidly_RestartsOnLevelGap_RefusesOutOfRange()
        {
            var (fx, view, _) = Open();
            Assert.True(G.Do(() => fx.Present(Up(7, 2, 3))));
            // A 3→4 right after 2→3 for the same skill continues in rapid mode, with its own
            // description.
            Assert.True(G.Do(() => fx.Present(Up(7, 3, 4, desc: "rapid"))));
            Assert.Equal(SkillUpgradeV24View.PresentationMode.Rapid, G.Do(() => view.Mode));
            Assert.Equal("rapid", G.Do(() => view.rapidDescription.text));
            // 快速模式播完（0.6 s）後再停留 0.8 s 才關
            G.Run(1.1f);
            Assert.True(G.Do(() => view.content.activeSelf));
            G.Run(0.5f);
            Assert.False(G.Do(() => view.content.activeSelf));

            // 等級不接續：TryPresent 拒絕，改從新的等級重開主面板
            Assert.True(G.Do(() => fx.Present(Up(7, 2, 3))));
            // A 1→2 after 2→3 does not follow on, so the main panel restarts from level 1.
            Assert.True(G.Do(() => fx.Present(Up(7, 1, 2))));
            Assert.Equal(SkillUpgradeV24View.PresentationMode.Main, G.Do(() => view.Mode));
            Assert.Equal("Lv.1 → Lv.2", G.Do(() => view.main.level.text));
            Assert.False(G.Do(() => view.TryPresent(new UpgradeResult { requestId = "skill-up-4", skillId = "7", fromLevel = 2, toLevel = 3 }, out _)));
            // 超過技能上限：Begin 後被拒，畫面收起；角色等級不在表內：不開始
            Assert.False(G.Do(() => fx.Present(Up(7, 4, 6))));
            Assert.False(G.Do(() => view.content.activeSelf));
            Assert.Equal(SkillUpgradeV24View.PresentationMode.Idle, G.Do(() => view.Mode));
            // Character level 6 is not in the level table, so nothing starts.
            Assert.False(G.Do(() => fx.Present(Up(8, 1, 2, beforeLevel: 6))));
            Close(view);
        }

        [Fact]
        public void CaptureCard_AppliesOnlyToReadyView_ScaledToFrameHeight()
        {
            var (fx, view, cell) = Open(panelActive: false);
            Assert.False(G.Do(() => view.Ready));
            // The capture succeeds while the view is not ready, but nothing is applied to the card
            // graphic yet.
            Assert.True(G.Do(() => fx.CaptureCard(101, 7, "R", cell)));
            Assert.False(G.Do(() => view.main.graphic.hideFrame));
            // Activating the panel makes the view ready, and the next Present applies the stored
            // capture.
            G.Do(() => view.transform.parent.gameObject.SetActive(true));
            Assert.True(G.Do(() => fx.Present(Up(7, 1, 2, "R"))));
            Assert.True(G.Do(() => view.main.graphic.hideFrame));
            // 取景 337（卡框 224×298，可見區中心偏移後最遠邊 168.5）× 396 × 1.2 / 298
            Assert.Equal(337f * 475.2f / 298f, G.Do(() => view.main.graphic.iconSize), 2);
            // Both sizes scale by 475.2 / 298, where 475.2 is 396 × 1.2 and 298 is the frame
            // height.
            Assert.Equal(298f * (0.8624161f - 0.0067114f) * 475.2f / 298f, G.Do(() => view.main.graphic.cardSize.y), 2);
            G.Do(() => fx.Cancel());
            Close(view);
        }
    }
}
