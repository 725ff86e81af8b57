/*
 * Exercises the QA tools and a few platform services against the running game. These include the
 * memory HUD's ping, the notification topic and local notifications, the hot-fix manifest, the
 * sprite-to-UI converter, and the QA menu with its categories, panels, toggles and server-bound
 * entries. Tests that change shared state (the environment, a player pref, the notification
 * setting or the login) restore it before returning, since the whole "Game" collection runs on one
 * game instance. Menu checks read the live QA canvas through Layout and Visible, so they depend on
 * its hierarchy names and the order its buttons are laid out.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Firebase.Messaging;
using Newtonsoft.Json;
using Unity.Notifications.Android;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using Utility;
using Xunit;

namespace ProgramTests
{
    [Collection("Game")]
    public class QATests
    {
        readonly GameFixture G;
        public QATests(GameFixture g) => G = g;

        /// <summary>
        /// Service fetches a registered service from the base service locator singleton. It is how
        /// the tests reach the HUD and the notification service.
        /// </summary>
        static T Service<T>() => Utility.Singleton.MonoSingleton<BaseServiceLocator>.Inst.GetService<T>();

        [Fact]
        public void MemoryHudShowsMemoryAndThePingOfTheSocketOpenedByALogin()
        {
            // Clearing the last reply first means the wait below can pass only on a reply that
            // follows this login.
            G.Do(() => SystemTimeComment.Last = null);
            G.LoginAsGuest();
            // 連上後 HUD 送出 system|time，回覆後顯示往返時間
            Assert.True(G.RunUntil(() => SystemTimeComment.Last != null));
            // The HUD text shows the round trip only after that reply is handled, so it is polled
            // rather than read once.
            Assert.True(G.RunUntil(() => Regex.IsMatch(Service<MemoryAdvancedHUD>().uiText.text, @"Ping: \d+ / s")));
            Assert.Contains("Total APP", G.Do(() => Service<MemoryAdvancedHUD>().uiText.text));
        }

        [Fact]
        public void NotificationTopicFollowsTheSavedSetting_LocalNotificationIsSent()
        {
            Assert.Contains("/topics/FusionPrix", FirebaseMessaging.Topics);
            // Restart saves the notification setting, then registers the notification service
            // again so it reads the setting and joins or leaves the topic.
            void Restart(bool notification) => G.Do(() =>
            {
                LocalConfig.Inst.UpdateConfig(c => c.Notification = notification);
                Utility.Singleton.MonoSingleton<BaseServiceLocator>.Inst.RegisterMono<FireBaseNotification>(null);
            });
            try
            {
                Restart(false);
                // The short run gives the new registration time to update the topic list before it
                // is checked.
                G.Run(0.05f);
                Assert.DoesNotContain("/topics/FusionPrix", FirebaseMessaging.Topics);
            }
            finally
            {
                // Running this in finally turns the setting and the subscription back on even if
                // the unsubscribed check fails.
                Restart(true);
                G.Run(0.05f);
            }
            Assert.Contains("/topics/FusionPrix", FirebaseMessaging.Topics);
            G.Do(() =>
            {
                var n = Service<FireBaseNotification>();
                // Registering comes before sending so the channel exists when the notification is
                // scheduled. The check then reads the last scheduled entry.
                n.OnRegisterNotification();
                n.OnSendMobileNotification("title", "text");
            });
            var sent = AndroidNotificationCenter.Scheduled.Last();
            Assert.Equal(("QUAMEDOR", "title", "text"), (sent.Channel, sent.Notification.Title, sent.Notification.Text));
        }

        [Fact]
        public void HotFixManifestReadsEachPlatformsVersion()
        {
            // The manifest holds one block per platform, each with its own Version. Here Android
            // has 7 and iOS has 5, while both share GameVersion 1.2.0.
            var manifest = JsonConvert.DeserializeObject<HotFixVersionManifest>(
                "{\"Android\":{\"GameVersion\":\"1.2.0\",\"Version\":\"7\"},\"iOS\":{\"GameVersion\":\"1.2.0\",\"Version\":\"5\"}}");
            var config = G.Do(() => new HotFixConfig());
            Assert.Equal(("Android", "7", "5"), (config.Platform, manifest.Android.Version, manifest.iOS.Version));
            Assert.Equal("HotFix", config.RootPath);
        }

        [Fact]
        public void ConverterTurnsSpriteRenderersIntoImagesAtScaledPositions()
        {
            var (root, img, group) = G.Do(() =>
            {
                var r = new GameObject("PSB");
                var c = r.AddComponent<PSBToUGUIConverter>();
                var g = new GameObject("Group");
                g.transform.SetParent(r.transform, false);
                g.transform.localPosition = new Vector3(1, 2, 0);
                var s = new GameObject("Sprite");
                s.transform.SetParent(g.transform, false);
                s.transform.localPosition = new Vector3(2.5f, 12, 0);
                // The sprite rect is 300×200, and the converted Image is expected to have the same
                // size.
                s.AddComponent<SpriteRenderer>().sprite = Sprite.Create(null, new Rect(0, 0, 300, 200), Vector2.zero);
                // Convert is non-public, so it is invoked through reflection on the component.
                typeof(PSBToUGUIConverter).GetMethod("Convert", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, null);
                return (r, s, g);
            });
            // A short run lets a frame pass before the converted objects are inspected.
            G.Run(0.1f);
            G.Do(() =>
            {
                Assert.Null(img.GetComponent<SpriteRenderer>());
                var rt = img.GetComponent<RectTransform>();
                Assert.NotNull(img.GetComponent<Image>());
                // Positions scale by 100 on x: the sprite's local x of 2.5 becomes 250, and the
                // group's (1, 2) becomes (100, 200).
                Assert.Equal(new Vector2(250, 0), rt.anchoredPosition);
                Assert.Equal(new Vector2(300, 200), rt.sizeDelta);
                Assert.Equal(new Vector2(100, 200), group.GetComponent<RectTransform>().anchoredPosition);
                Assert.Equal(new Vector2(1080, 2400), root.GetComponent<RectTransform>().sizeDelta);
                // Destroying the root also removes the group and the sprite under it.
                Object.Destroy(root);
            });
        }

        [Fact]
        public void CharacterLineMarksTheChapterRangeDoneOnTheServer()
        {
            var account = G.LoginAsGuest();
            G.Do(() =>
            {
                var go = new GameObject("QA_CharacterLine");
                var panel = go.AddComponent<QA_CharacterLine>();
                panel.canvasGroup = go.AddComponent<CanvasGroup>();
                panel.inputField_A = new GameObject("A").AddComponent<InputField>();
                panel.inputField_B = new GameObject("B").AddComponent<InputField>();
                panel.inputField_C = new GameObject("C").AddComponent<InputField>();
                // Chapter C1 with the range 2 to 4 covers three chapters. The server therefore
                // records three entries for this account, one of them C1/4.
                panel.inputField_A.text = "C1";
                panel.inputField_B.text = "2";
                panel.inputField_C.text = "4";
                panel.SetDone();
                // SetDone clears the chapter field once the request is sent.
                Assert.Equal("", panel.inputField_A.text);
            });
            // The server's dictionary is read under its own lock, and the loop waits until all
            // three chapters have arrived.
            Assert.True(G.RunUntil(() => { lock (GameServer.ChaptersDone) return GameServer.ChaptersDone.TryGetValue(account, out var d) && d.Count == 3; }));
            Assert.Contains("C1/4", GameServer.ChaptersDone[account]);
        }

        [Fact]
        public void TestToolsAreGatedByTheEnvironment()
        {
            G.Do(() =>
            {
                var saved = StaticData.Inst.Environment;
                try
                {
                    // In Dev with the pref deleted, the battle tool starts enabled, and saving
                    // false turns it off.
                    StaticData.Inst.Environment = Environment.Dev;
                    PlayerPrefs.DeleteKey("QA_BattleTestToolEnabled");
                    Assert.True(QA_BattleTestTool.IsEnabled);
                    QA_BattleTestTool.SetEnabled(false);
                    Assert.False(QA_BattleTestTool.IsEnabled);
                    Assert.True(Game.AOT.FirebaseBootstrap.IsTestEnvironment());
                    Assert.True(QA_MonsterTest.IsAllowedEnvironment());

                    // In Prd the pref no longer counts: enabling it still leaves the tool off. The
                    // Firebase and monster-test checks also report a non-test environment.
                    StaticData.Inst.Environment = Environment.Prd;
                    QA_BattleTestTool.SetEnabled(true);
                    Assert.False(QA_BattleTestTool.IsEnabled);
                    Assert.False(Game.AOT.FirebaseBootstrap.IsTestEnvironment());
                    Assert.False(QA_MonsterTest.IsAllowedEnvironment());
                    // In Prd this call must return without throwing, or the test fails here.
                    Game.AOT.FirebaseBootstrap.ThrowTestException();
                }
                finally
                {
                    // Restoring in finally keeps Prd and the pref from leaking into later tests on
                    // the shared game.
                    StaticData.Inst.Environment = saved;
                    PlayerPrefs.DeleteKey("QA_BattleTestToolEnabled");
                }
            });
        }

        const string Layout = "CanvasQA/Menu/Scroll/MenuLayout/";

        bool QAShown() => G.Do(() => EngineHost.Find("CanvasQA") != null);
        /// <summary>
        /// Visible lists the text of the active Text components under the menu layout, in hierarchy
        /// order. GetComponentsInChildren skips inactive objects by default, and hierarchy order is
        /// the on-screen order of the menu.
        /// </summary>
        List<string> Visible() => G.Do(() => EngineHost.Find(Layout.TrimEnd('/')).GetComponentsInChildren<Text>().Select(t => t.text).ToList());

        /// <summary>
        /// OpenCategory opens the QA canvas and taps a category by its title. It fails the test if
        /// that button cannot be tapped.
        /// </summary>
        void OpenCategory(string title)
        {
            G.Do(() => LobbyEvent.Trigger(LobbyEventType.ShowQA));
            Assert.True(G.Do(() => EngineHost.Tap(Layout + "Button_Category_" + title)));
        }

        [Fact]
        public void QAMenuOpensAtItsCategoriesShowsACategoryAndGoesBackClosesAndIsKickedOut()
        {
            G.Do(() => LobbyEvent.Trigger(LobbyEventType.ShowQA));
            // The top level lists one button per category, each showing its entry count.
            Assert.Equal(new[] { "引導／教學（2）", "劇情／關卡（3）", "角色／帳號（5）", "社團（4）", "主題季（3）", "戰鬥（5）", "儲值／訂單（2）", "系統（12）" }, Visible());
            G.Do(() => EngineHost.Tap(Layout + "Button_Category_儲值／訂單"));
            // Inside a category, a back button comes first, followed by the category's entries.
            Assert.Equal(new[] { "返回分類", "AppleSandbox", "PenddingOrder" }, Visible());
            G.Do(() => EngineHost.Tap(Layout + "Button_MenuBack"));
            // Back returns to the eight categories.
            Assert.Equal(8, Visible().Count);
            G.Do(() => EngineHost.Tap("CanvasQA/Menu/Button_MenuClose"));
            Assert.False(QAShown());
            G.Do(() => LobbyEvent.Trigger(LobbyEventType.ShowQA));
            Assert.True(QAShown());
            // A kick-out closes QA the same way its close button does.
            G.Do(() => LobbyEvent.Trigger(LobbyEventType.KickOut));
            Assert.False(QAShown());
        }

        [Fact]
        public void PanelEntryOpensItsPanelReturnsToTheMenuAndItsActionClosesTheQA()
        {
            OpenCategory("角色／帳號");
            G.Do(() => EngineHost.Tap(Layout + "Button_GetCharacter"));
            // The tap fails because the menu under the panel is hidden while the panel is open.
            Assert.False(G.Do(() => EngineHost.Tap(Layout + "Button_LevelUp")));   // 母頁已收起
            Assert.True(G.Do(() => EngineHost.Tap("CanvasQA/Panel_GetCharacter/Button_Close")));
            // 回到剛才的分類
            Assert.Contains("角色技能升級", Visible());
            G.Do(() => EngineHost.Tap(Layout + "Button_GetCharacter"));
            G.Do(() => EngineHost.Tap("CanvasQA/Panel_GetCharacter/Button_Character"));
            // The character button grants character 100001 and closes QA on its own.
            Assert.Equal("獲得角色：100001", G.Text("CanvasGetCharacter/txt_Title"));
            Assert.False(QAShown());
            // Closing the reward screen lets the next test start from the lobby.
            G.Do(() => EngineHost.Tap("CanvasGetCharacter/Button_Close"));
        }

        [Fact]
        public void ToggleEntriesFlipTheirPrefAndLabel()
        {
            OpenCategory("系統");
            // The toggle's state lives in a pref that persists between runs, so the test starts
            // from whatever state it finds.
            var was = G.Do(() => QA_BackgroundTest.IsTestOn());
            G.Do(() => EngineHost.Tap(Layout + "Button_BackgroundTestToggle"));
            Assert.Equal(!was, G.Do(() => QA_BackgroundTest.IsTestOn()));
            // The label shows the state after the tap.
            Assert.Equal(was ? "測試角色：關" : "測試角色：開", G.Text(Layout + "Button_BackgroundTestToggle"));
            // Tapping again puts the pref back as it was.
            G.Do(() => EngineHost.Tap(Layout + "Button_BackgroundTestToggle"));
            Assert.Equal(was, G.Do(() => QA_BackgroundTest.IsTestOn()));
        }

        [Fact]
        public void ServerBoundEntrySendsAndShowsTheReplyAndARefusal()
        {
            G.LoginAsGuest();   // the server pushes its activity list (SP1 = 7) when the socket opens
            // Cleared so that the wait sees only the reply to this entry.
            G.Do(() => QAReplyComment.Last = null);
            OpenCategory("劇情／關卡");
            // The entry closes QA as soon as it sends its request; the reply arrives later.
            G.Do(() => EngineHost.Tap(Layout + "Button_Sp1"));
            Assert.False(QAShown());
            Assert.True(G.RunUntil(() => QAReplyComment.Last != null));
            // The reply carries e 0, activity 7 and a list of two items. Its JSON is echoed into
            // the tip with a "[QA]" prefix.
            Assert.Equal((0, 7, 2), G.Do(() => ((int)QAReplyComment.Last["e"], (int)QAReplyComment.Last["ActivityID"], ((Newtonsoft.Json.Linq.JArray)QAReplyComment.Last["List"]).Count)));
            Assert.StartsWith("[QA] {\"ActivityID\":7", G.Text("CanvasTip/img_Tip/txt_Tip"));
            // 伺服器沒有的活動 → 拒絕並顯示失敗
            G.Do(() => { QAReplyComment.Last = null; ClientSend.Inst.ActivityExchangelist(8, "SP9"); });
            Assert.True(G.RunUntil(() => QAReplyComment.Last != null));
            Assert.StartsWith("[QA] 失敗 1002", G.Text("CanvasTip/img_Tip/txt_Tip"));
        }

        [Fact]
        public void LogoutEntryClosesTheQAAndTheGameSocketAndShowsTheLoginScreen()
        {
            G.LoginAsGuest();
            OpenCategory("系統");
            Assert.True(G.Do(() => EngineHost.Tap(Layout + "Button_QALogout")));
            Assert.False(QAShown());
            // Both flags must be false: the socket is neither connecting nor open.
            Assert.False(G.Do(() => WebSocketService.Inst.IsConnectWs || WebSocketService.Inst.IsOpen));
            Assert.True(G.Do(() => EngineHost.Find("CanvasLogin/layout_Default/btn_Guest") != null));
            // Logging in again leaves a session for later tests that assume one.
            G.LoginAsGuest();
        }

        [Fact]
        public void LevelUpEntryLevelsEveryOwnedCharactersSkillsFromTheListsTheServerPushed()
        {
            var account = G.LoginAsGuest();
            OpenCategory("角色／帳號");
            G.Do(() => EngineHost.Tap(Layout + "Button_LevelUp"));
            // The panel's button sends the request and closes QA.
            Assert.True(G.Do(() => EngineHost.Tap("CanvasQA/Panel_LevelUp/Button_LevelUp")));
            Assert.False(QAShown());
            // character 1 owns skills 1001 and 1002 in the Skill table (top levels 2 and 1); 100001 has none
            Assert.True(G.RunUntil(() => { lock (GameServer.SkillLevels) return GameServer.SkillLevels.TryGetValue(account, out var l) && l.Count == 2; }));
            // Skill 1001 of character 1 is stored under the key "1/1001" at its top level of 2.
            Assert.Equal(2, GameServer.SkillLevels[account]["1/1001"]);
        }

        [Fact]
        public void EntriesAreSortedIntoTheirCategoriesAndTestOnlyEntriesNeedATestEnvironment()
        {
            var labels = G.Do(() =>
            {
                var saved = StaticData.Inst.Environment;
                // This is the loaded asset, not an instance. The button added to it therefore
                // appears in every instance made from it until it is destroyed in finally.
                var template = Addressables.LoadAssetAsync<GameObject>("CanvasQA").WaitForCompletion();
                // The extra button matches no category row, so it should land in the last
                // category.
                var extra = new GameObject("Button_Extra", typeof(RectTransform), typeof(Text));
                extra.transform.SetParent(template.transform.Find("Menu/Scroll/MenuLayout"), false);
                // Prd is set before instantiating because the entries are filtered when the
                // instance is built.
                StaticData.Inst.Environment = Environment.Prd;
                try
                {
                    var qa = Object.Instantiate(template);
                    var layout = qa.transform.Find("Menu/Scroll/MenuLayout");
                    // all includes inactive texts, so a name missing from it means the entry was
                    // removed, not merely hidden.
                    var all = layout.GetComponentsInChildren<Text>(true).Select(t => t.gameObject.name).ToList();
                    var shown = layout.GetComponentsInChildren<Text>(true).Where(t => t.gameObject.activeSelf).Select(t => t.text).ToList();
                    // DestroyImmediate removes the instance within this call, before finally
                    // restores the environment and the template.
                    Object.DestroyImmediate(qa);
                    return (all, shown);
                }
                finally
                {
                    StaticData.Inst.Environment = saved;
                    Object.DestroyImmediate(extra);
                }
            });
            // These six entries must be removed from the Prd menu.
            foreach (var name in new[] { "Button_CrashlyticsCrash", "Button_CrashlyticsException", "Button_AnalyticsDebugTest", "Button_MonsterTest", "Button_SeasonDiceMap", "Button_LobbyBgmFake" })
                Assert.DoesNotContain(name, labels.all);
            // 表上找不到的條目歸「其他」，排最後；被環境擋掉的條目不計入分類
            Assert.Equal(new[] { "引導／教學（2）", "劇情／關卡（3）", "角色／帳號（5）", "社團（4）", "主題季（1）", "戰鬥（4）", "儲值／訂單（2）", "系統（6）", "其他（1）" }, labels.shown);
        }

        [Fact]
        public void MaintenanceMarqueeEntryCyclesLongShortAndCancel()
        {
            // Each step records the label before the tap, whether the first message is longer than
            // 20 characters, and the cancel flag.
            var steps = new List<(string Label, bool Long, bool Cancel)>();
            for (int i = 0; i < 4; i++)
            {
                OpenCategory("系統");
                var label = G.Text(Layout + "Button_MaintainMarquee");
                G.Do(() => EngineHost.Tap(Layout + "Button_MaintainMarquee"));
                var info = G.Do(() => BaseService.MarqueeMaintainBroadcastComment.Last);
                // Every broadcast carries marquee ID -3042 and starts 24 hours (86,400,000 ms)
                // after the server time it holds.
                Assert.Equal((-3042, info.ServerTime + 24L * 3600 * 1000), (info.MarqueeID, info.StartTime));
                steps.Add((label, info.Messages[0].Content.Length > 20, info.IsCancel));
            }
            // The entry keeps its place in the cycle across tests, so the run may begin at any
            // step. start is the first step that showed the long-text label.
            var start = steps.FindIndex(s => s.Label == "跑馬燈：長文字");
            var cycle = new[] { ("跑馬燈：長文字", true, false), ("跑馬燈：短文字", false, false), ("跑馬燈：取消", false, true) };
            // With start 1, the indexes are (0+3−1)%3 = 2, then 0, 1 and 2, giving cancel, long,
            // short, cancel. Adding 3 keeps the left operand from going negative when start is
            // above i.
            for (int i = 0; i < 4; i++) Assert.Equal(cycle[(i + 3 - start) % 3], steps[i]);
        }
    }
}
