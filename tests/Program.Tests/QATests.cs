using System.Linq;
using System.Reflection;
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

        static GameObject Spawn(string key) => Object.Instantiate(Addressables.LoadAssetAsync<GameObject>(key).WaitForCompletion());

        [Fact]
        public void MemoryHudShowsMemoryAndThePingFromTheServersTimeReply()
        {
            G.LoginAsGuest();
            var hud = G.Do(() => Spawn("MemoryAdvancedHUD"));
            G.Run(0.1f);
            G.Do(() => SystemTimeComment.Last = null);
            G.Do(() => PingEvent.Trigger(PingEventType.Ping));
            Assert.True(G.RunUntil(() => SystemTimeComment.Last != null));
            G.Run(0.6f);
            var text = G.Do(() => hud.GetComponentInChildren<Text>().text);
            Assert.Matches(@"Ping: \d+ / s", text);
            Assert.Contains("Total APP", text);
            G.Do(() => PingEvent.Trigger(PingEventType.End));
            G.Do(() => Object.Destroy(hud));
        }

        [Fact]
        public void NotificationComponentFollowsTheSettingAndSendsALocalNotification()
        {
            var go = G.Do(() => Spawn("FireBaseNotification"));
            G.Run(0.1f);
            Assert.Contains("/topics/FusionPrix", FirebaseMessaging.Topics);
            G.Do(() =>
            {
                var n = go.GetComponent<FireBaseNotification>();
                n.OnRegisterNotification();
                n.OnSendMobileNotification("title", "text");
            });
            var sent = AndroidNotificationCenter.Scheduled.Last();
            Assert.Equal(("QUAMEDOR", "title", "text"), (sent.Channel, sent.Notification.Title, sent.Notification.Text));
            // 關閉推播 → 退訂
            G.Do(() => FireBaseNotification.ApplySubscription(false));
            Assert.DoesNotContain("/topics/FusionPrix", FirebaseMessaging.Topics);
            G.Do(() => Object.Destroy(go));
        }

        [Fact]
        public void HotFixManifestReadsEachPlatformsVersion()
        {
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
                s.AddComponent<SpriteRenderer>().sprite = Sprite.Create(null, new Rect(0, 0, 300, 200), Vector2.zero);
                typeof(PSBToUGUIConverter).GetMethod("Convert", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, null);
                return (r, s, g);
            });
            G.Run(0.1f);
            G.Do(() =>
            {
                Assert.Null(img.GetComponent<SpriteRenderer>());
                var rt = img.GetComponent<RectTransform>();
                Assert.NotNull(img.GetComponent<Image>());
                Assert.Equal(new Vector2(250, 0), rt.anchoredPosition);
                Assert.Equal(new Vector2(300, 200), rt.sizeDelta);
                Assert.Equal(new Vector2(100, 200), group.GetComponent<RectTransform>().anchoredPosition);
                Assert.Equal(new Vector2(1080, 2400), root.GetComponent<RectTransform>().sizeDelta);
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
                panel.inputField_A.text = "C1";
                panel.inputField_B.text = "2";
                panel.inputField_C.text = "4";
                panel.SetDone();
                Assert.Equal("", panel.inputField_A.text);
            });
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
                    StaticData.Inst.Environment = Environment.Dev;
                    PlayerPrefs.DeleteKey("QA_BattleTestToolEnabled");
                    Assert.True(QA_BattleTestTool.IsEnabled);
                    QA_BattleTestTool.SetEnabled(false);
                    Assert.False(QA_BattleTestTool.IsEnabled);
                    Assert.True(Game.AOT.FirebaseBootstrap.IsTestEnvironment());
                    Assert.True(QA_MonsterTest.IsAllowedEnvironment());

                    StaticData.Inst.Environment = Environment.Prd;
                    QA_BattleTestTool.SetEnabled(true);
                    Assert.False(QA_BattleTestTool.IsEnabled);
                    Assert.False(Game.AOT.FirebaseBootstrap.IsTestEnvironment());
                    Assert.False(QA_MonsterTest.IsAllowedEnvironment());
                    Game.AOT.FirebaseBootstrap.ThrowTestException();
                }
                finally
                {
                    StaticData.Inst.Environment = saved;
                    PlayerPrefs.DeleteKey("QA_BattleTestToolEnabled");
                }
            });
        }
    }
}
