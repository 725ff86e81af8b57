/*
 * Tests the game's start-up and base services on the one game that the Game collection fixture
 * boots: domain choice, pipes policy, server-push dispatch, auth loading progress, the QA FPS
 * display, layout rebuild batching and the domain probe. Every call into the game goes through
 * G.Do on the engine thread, and game time moves only through G.Run, G.RunUntil or
 * EngineHost.Tick. Every test leaves the shared game as it found it. Subscriptions end and
 * canvases are hidden in finally blocks. ApplyPipes puts back GameServer.Pipes, and its callers
 * put back the StaticData fields that a second start changes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BaseService;
using Game.AOT;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Utility;
using Utility.Event;
using Xunit;

namespace ProgramTests
{
    /// <summary>
    /// All classes in the Game collection share one GameFixture, and the fixture's assembly
    /// attribute turns off parallel runs, so these tests never overlap with the others.
    /// </summary>
    [Collection("Game")]
    public class FoundationTests : IEventListener<CavLoadingEvent>
    {
        readonly GameFixture G;
        /// <summary>
        /// Holds the type of each CavLoadingEvent heard while subscribed. xUnit builds a new
        /// instance for each test, so each test starts with an empty list.
        /// </summary>
        readonly List<CavLoadingEventType> loadings = new List<CavLoadingEventType>();
        public FoundationTests(GameFixture g) => G = g;
        void IEventListener<CavLoadingEvent>.OnEventTrigger(CavLoadingEvent e) => loadings.Add(e.Type);

        /// <summary>
        /// Must run inside G.Do, because it reads the game's locator singleton.
        /// </summary>
        static T Service<T>() => Utility.Singleton.MonoSingleton<BaseServiceLocator>.Inst.GetService<T>();

        [Fact]
        public void A1_StartPicksDomainAppliesPipesAndRegistersCanvases()
        {
            // The fixture's Domain is the first candidate in environment.json. Start-up must have
            // picked it and marked the domain ready.
            Assert.Equal(G.Domain, StaticData.Inst.Domain);
            Assert.True(StaticData.Inst.DomainReady);
            // The initializer's object disappears once the start has finished. ApplyPipes waits on
            // the same sign.
            Assert.Null(G.Do(() => EngineHost.Find(nameof(BaseServiceInitializer))));
            // Both values are read straight from the pipes that the GameServer served at boot.
            Assert.Equal((string)GameServer.Pipes["privacyUrl"], CacheData.Inst.URL_PRIVACY_POLICY);
            Assert.Equal((string)GameServer.Pipes["version"]["Master"]["GoogleStore"], StaticData.Inst.GooglePlayerURL);
            Assert.False(StaticData.Inst.NeedForceUpdate);
            Assert.NotEqual(-1, LocalConfig.Inst.GetData().Language);
            Assert.Equal(60, Application.targetFrameRate);
            G.Do(() =>
            {
                // Each of these canvases must hang under one of the engine's roots, which shows it
                // was registered and placed in the scene.
                foreach (var c in new BaseUIController[] { Service<CanvasAuthLoading>(), Service<CanvasLoopLoading>(), Service<CanvasMessageBox>(), Service<CanvasTip>() })
                    Assert.Contains(c.transform.root.gameObject, EngineHost.Roots);
            });
        }

        [Fact]
        public void A2_ServerPushReachesItsHandler_UnknownTargetDropped()
        {
            // A success reply (e 0, IsOK true), used as the payload for every trigger below.
            var quit = JObject.Parse("{\"e\":0,\"IsOK\":true,\"s\":\"\",\"ErrString\":\"\"}");
            G.Do(() =>
            {
                CacheData.Inst.IsFriendFight = true;
                // A target with no handler is dropped without throwing. The literal "User|Quit"
                // also leaves the flag set, so only the BaseServiceS2CEvent.UserQuit value reaches
                // the quit handler.
                PacketHandlerEvent.Trigger("no|such", quit);
                PacketHandlerEvent.Trigger("User|Quit", quit);
                Assert.True(CacheData.Inst.IsFriendFight);
                PacketHandlerEvent.Trigger(BaseServiceS2CEvent.UserQuit, quit);
                Assert.False(CacheData.Inst.IsFriendFight);
                // The flag is set again, so the test can see the second route clear it: the same
                // push sent as a server-push game event, with the target in tm.
                CacheData.Inst.IsFriendFight = true;
                QUAMEDOR.GameEvent.Trigger(QUAMEDOR.GameEventType.SERVER_PUSH_EVENT, jObject: quit, tm: BaseServiceS2CEvent.UserQuit);
                Assert.False(CacheData.Inst.IsFriendFight);
            });
        }

        [Fact]
        public void A3_DoWorkShowsAuthLoadingAndFinishes()
        {
            var canvas = G.Do(() => Service<CanvasAuthLoading>());
            var label = G.Do(() => canvas.transform.Find("txt_value").GetComponent<Text>());
            // Subscribe before DoWork so the finish event cannot be missed. The finally block
            // unsubscribes, so later tests do not add to this instance.
            G.Do(() => EventMGR.Subscribe<CavLoadingEvent>(this));
            try
            {
                G.Do(() => BaseServiceEvent.Trigger(BaseServiceEventType.DoWork));
                // After 0.5 s of game time, progress is partway: between 30% and 70%, with two
                // decimals (for example "47.12%"), and no finish event yet.
                G.Run(0.5f);
                Assert.True(canvas.IsShow);
                Assert.Matches(@"^[0-9]+\.[0-9]{2}%$", label.text);
                // Parsed with the invariant culture, so the "." separator is read the same on any
                // machine.
                Assert.InRange(float.Parse(label.text.TrimEnd('%'), System.Globalization.CultureInfo.InvariantCulture), 30f, 70f);
                Assert.Empty(loadings);
                // After 1.1 s in total, progress has finished: exactly one LoadingFinish, label
                // "100.00%" and a full fill image.
                G.Run(0.6f);
                Assert.Equal(new[] { CavLoadingEventType.LoadingFinish }, loadings);
                Assert.Equal("100.00%", label.text);
                Assert.Equal(1f, G.Do(() => canvas.transform.Find("img_back/img_value").GetComponent<Image>().fillAmount));
            }
            finally
            {
                G.Do(() => EventMGR.UnSubscribe<CavLoadingEvent>(this));
                // Hides the shared canvas so later tests find it closed.
                G.Do(() => AuthLoadingEvent.Trigger(AuthLoadingEventType.HideCanvas));
            }
        }

        [Fact]
        public void A3_HiddenDoWorkStillFinishes()
        {
            G.Do(() => EventMGR.Subscribe<CavLoadingEvent>(this));
            try
            {
                // With isHideLoading the same timed run completes and sends LoadingFinish, but the
                // canvas is never shown.
                G.Do(() => BaseServiceEvent.Trigger(BaseServiceEventType.DoWork, isHideLoading: true));
                G.Run(1.1f);
                Assert.False(G.Do(() => Service<CanvasAuthLoading>().IsShow));
                Assert.Equal(new[] { CavLoadingEventType.LoadingFinish }, loadings);
            }
            finally
            {
                G.Do(() => EventMGR.UnSubscribe<CavLoadingEvent>(this));
            }
        }

        [Fact]
        public void A4_FpsDisplayOnlyWhenQaPrefIsOn()
        {
            G.Do(() =>
            {
                Assert.Null(EngineHost.Find("[FpsDisplay]"));
                // Spawn does nothing while the QA pref is off.
                FpsDisplay.Spawn();
                Assert.Null(EngineHost.Find("[FpsDisplay]"));
                FpsDisplay.SetEnabled(true);
                // The fallback of 0 here, and of 1 on the later read, proves the pref was actually
                // written, not just missing.
                Assert.Equal(1, PlayerPrefs.GetInt("QA_FpsDisplayEnabled", 0));
                Assert.NotNull(EngineHost.Find("[FpsDisplay]"));
                FpsDisplay.SetEnabled(false);
                Assert.Equal(0, PlayerPrefs.GetInt("QA_FpsDisplayEnabled", 1));
            });
            // A frame must pass before the display is gone, because Unity's Object.Destroy takes
            // effect at the end of the frame.
            G.Run(0.1f);
            Assert.Null(G.Do(() => EngineHost.Find("[FpsDisplay]")));
        }

        /// <summary>
        /// Counts the horizontal layout passes run on its own RectTransform, which is one per
        /// rebuild.
        /// </summary>
        class Counter : MonoBehaviour, ILayoutController
        {
            public int Rebuilds;
            public void SetLayoutHorizontal() => Rebuilds++;
            public void SetLayoutVertical() { }
        }

        [Fact]
        public void A5_LayoutRebuildBatcherRebuildsEachRectOncePerFrame()
        {
            G.Do(() =>
            {
                var a = new GameObject("batch-a", typeof(RectTransform)).AddComponent<Counter>();
                var off = new GameObject("batch-off", typeof(RectTransform)).AddComponent<Counter>();
                off.gameObject.SetActive(false);
                // The rect of a is requested twice and the inactive rect once, all in the same
                // frame.
                LayoutRebuildBatcher.RequestRebuild((RectTransform)a.transform);
                LayoutRebuildBatcher.RequestRebuild((RectTransform)a.transform);
                LayoutRebuildBatcher.RequestRebuild((RectTransform)off.transform);
                // Nothing is rebuilt at request time. The work waits for the next tick.
                Assert.Equal(0, a.Rebuilds);
                EngineHost.Tick();
                Assert.Equal(1, a.Rebuilds);
                // The inactive rect's request is not kept: activating it before the next tick
                // still gives no rebuild. That tick also does not rebuild a again, so handled
                // requests are cleared.
                off.gameObject.SetActive(true);
                EngineHost.Tick();
                Assert.Equal(1, a.Rebuilds);
                Assert.Equal(0, off.Rebuilds);
                Object.Destroy(a.gameObject);
                Object.Destroy(off.gameObject);
            });
        }

        // Pipes policy through the program's start: a second start, made as ModuleInitializer makes the first, fetches
        // the changed pipes, applies them and registers the services again.
        void ApplyPipes(string master, string demo, string demoPipe)
        {
            // Restored in finally, so later tests see the boot-time pipes again.
            var saved = GameServer.Pipes;
            // A deep clone, so the edits below leave the saved object untouched.
            var pipes = (JObject)saved.DeepClone();
            pipes["version"]["Master"]["Version"] = master;
            pipes["version"]["Demo"]["Version"] = demo;
            pipes["demoPipe"] = demoPipe;
            GameServer.Pipes = pipes;
            try
            {
                G.Do(() => new GameObject(nameof(BaseServiceInitializer)).AddComponent<BaseServiceInitializer>());
                // Fails after RunUntil's default 10 s of real time.
                Assert.True(G.RunUntil(() => EngineHost.Find(nameof(BaseServiceInitializer)) == null), "start did not finish");
                G.Run(0.1f); // the services it registered start
            }
            finally
            {
                GameServer.Pipes = saved;
            }
        }

        [Theory]
        [InlineData("999.0", true)]
        [InlineData("1.0.0.1", true)]
        [InlineData("1.0.0-rc", true)]
        [InlineData("1.0", false)]
        public void PipesMasterVersionNewerThanAppForcesUpdate(string master, bool force)
        {
            Assert.Equal("1.0.0", Application.version);
            try
            {
                // An empty demo version keeps the build out of demo mode.
                ApplyPipes(master, "", "");
                Assert.Equal(force, StaticData.Inst.NeedForceUpdate);
                Assert.False(StaticData.Inst.IsDemoBuild);
            }
            finally
            {
                StaticData.Inst.NeedForceUpdate = false;
            }
        }

        [Fact]
        public void PipesDemoVersionSwitchesToDemoPipe()
        {
            var domain = StaticData.Inst.Domain;
            try
            {
                // The demo version is the app version with spaces around it, and it still matches.
                // The domain then switches to demoPipe, and no update is forced even though the
                // master version is 999.0.
                ApplyPipes("999.0", " " + Application.version + " ", "demo-pipe:1");
                Assert.True(StaticData.Inst.IsDemoBuild);
                Assert.Equal("demo-pipe:1", StaticData.Inst.Domain);
                Assert.False(StaticData.Inst.NeedForceUpdate);
            }
            finally
            {
                // The start moved the domain and the Addressable base URL to the demo pipe; both
                // go back to the boot domain.
                StaticData.Inst.Domain = domain;
                Addressable.AddressableConfig.Inst.SetBaseURL("https://" + domain);
                StaticData.Inst.IsDemoBuild = false;
                StaticData.Inst.NeedForceUpdate = false;
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task DomainProbePassesOverACandidateThatDoesNotAnswer()
        {
            // Port 0 lets the system choose a free port. The listener is then stopped, so the
            // "dead" candidate is on the real host but nothing answers there.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var dead = G.Domain.Split(':')[0] + ":" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var probe = (string)GameServer.LoadEnvironment()["probePath"];
            // Both probes start on the engine thread and become Tasks so their completion can be
            // polled.
            var both = G.Do(() => DomainSelector.PickFastestAsync(new[] { dead, G.Domain }, StaticData.Inst.HttpsProtocol, probe, 1000, CancellationToken.None).AsTask());
            var none = G.Do(() => DomainSelector.PickFastestAsync(new[] { dead }, StaticData.Inst.HttpsProtocol, probe, 1000, CancellationToken.None).AsTask());
            // Frames are ticked until both finish, because their continuations run in the engine's
            // player loop.
            Assert.True(G.RunUntil(() => both.IsCompleted && none.IsCompleted));
            Assert.Equal(G.Domain, await both);
            // With no candidate answering, the probe returns null.
            Assert.Null(await none);
        }
    }
}
