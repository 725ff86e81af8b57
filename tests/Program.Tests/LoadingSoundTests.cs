/*
 * Tests the loading canvases (launch, loop, tutorial, waiting), the sound manager, the lobby
 * background and the screen adapter on the shared booted game. Each test raises the game's events
 * inside G.Do, moves game time with G.Run, then reads UI nodes by path under a canvas or audio
 * sources under SoundMGR. Timings are checked on both sides: a state is asserted just before a
 * delay runs out and again just after. Anything a test changes in shared state is restored in a
 * finally block, so later tests start from the boot-time state. That includes local config, the
 * season table, subscriptions, the character list, sound settings and the screen resolution.
 */
using System.Collections.Generic;
using System.Linq;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Utility;
using Utility.Event;
using Utility.Singleton;
using Xunit;

namespace ProgramTests
{
    /// <summary>
    /// Shares the booted game with the other Game collection classes. Tests never run in parallel.
    /// </summary>
    [Collection("Game")]
    public class LoadingSoundTests : IEventListener<TutorialPart2Event>
    {
        readonly GameFixture G;
        /// <summary>
        /// Counts TutorialPart2Event deliveries while subscribed. It is per test, because xUnit
        /// builds a new instance for each test.
        /// </summary>
        int step2Events;
        public LoadingSoundTests(GameFixture g) => G = g;
        void IEventListener<TutorialPart2Event>.OnEventTrigger(TutorialPart2Event e) => step2Events++;

        static T Service<T>() => MonoSingleton<BaseServiceLocator>.Inst.GetService<T>();
        /// <summary>
        /// Looks up a child by path under the canvas on the engine thread. A wrong path makes
        /// Transform.Find return null, and the GetComponent call then throws.
        /// </summary>
        T Node<T>(Component canvas, string path) where T : Component => G.Do(() => canvas.transform.Find(path).GetComponent<T>());
        /// <summary>
        /// activeInHierarchy is used, so a node under an inactive parent counts as inactive.
        /// </summary>
        bool Active(Component canvas, string path) => G.Do(() => canvas.transform.Find(path).gameObject.activeInHierarchy);

        /// <summary>Playing, audible sources of a track, as clip names.</summary>
        string[] Playing(string track) => G.Do(() => SoundMGR.Inst.GetComponentsInChildren<AudioSource>()
            .Where(s => s.name.StartsWith(track + "_") && s.isPlaying && !s.mute && s.volume > 0f).Select(s => s.clip.name).ToArray());

        /// <summary>
        /// Replaces the season table with the given JSON. "[]" leaves no season, which is how the
        /// finally blocks reset it.
        /// </summary>
        static void Seasons(string json) => SeasonTable.Inst.SaveData(json);

        [Fact]
        public void C1_LaunchLoadingShowsTipProgressSizeAndHides()
        {
            var canvas = G.Do(() => Service<CanvasLaunchLoading>());
            G.Do(() =>
            {
                // All four events are raised in the same frame. After one short run, the canvas
                // must show the download tip, a 0.4 fill, and the size string "35" as "35%".
                LaunchLoadingEvent.Trigger(LaunchLoadingEventType.ShowCanvas);
                LaunchLoadingEvent.Trigger(LaunchLoadingEventType.DownloadTip);
                LaunchLoadingEvent.Trigger(LaunchLoadingEventType.SetProgressbar, 0.4f);
                LaunchLoadingEvent.Trigger(LaunchLoadingEventType.SetLoadingSize, 0f, "35");
            });
            G.Run(0.1f);
            Assert.True(canvas.IsShow);
            Assert.Equal("Downloading resources...", Node<Text>(canvas, "txt_Tip").text);
            Assert.Equal(0.4f, Node<Image>(canvas, "img_back/img_value").fillAmount, 3);
            Assert.Equal("35%", Node<Text>(canvas, "txt_value").text);
            // The canvas reports hidden only after the hide has had 0.6 s of game time.
            G.Do(() => LaunchLoadingEvent.Trigger(LaunchLoadingEventType.HideCanvas));
            G.Run(0.6f);
            Assert.False(canvas.IsShow);
        }

        [Fact]
        public void C2_LoopLoadingUsesRemoteArtAndRevertsBeforeCatalogUpdate()
        {
            var canvas = G.Do(() => Service<CanvasLoopLoading>());
            // The loop canvas opens with remote art: the "_remote" logo sprite and a cloned
            // LoadingBackground, with the spine loader hidden.
            G.Do(() => CavLoadingEvent.Trigger(CavLoadingEventType.ShowLoop));
            G.Run(0.1f);
            Assert.True(canvas.IsShow);
            Assert.Equal("ESP_logo_en_remote", Node<Image>(canvas, "img_Logo").sprite.name);
            Assert.NotNull(G.Do(() => canvas.transform.Find("LoadingBackground(Clone)")));
            Assert.False(Active(canvas, "spine_Loading"));
            // 開始下載資源：更新 catalog 前先換回本地背景與 Logo
            G.Do(() => LaunchLoadingEvent.Trigger(LaunchLoadingEventType.DownloadTip));
            G.Run(0.1f);
            // The local logo, no cloned background, and the spine loader active again.
            Assert.Equal("ESP_logo_en", Node<Image>(canvas, "img_Logo").sprite.name);
            Assert.Null(G.Do(() => canvas.transform.Find("LoadingBackground(Clone)")));
            Assert.True(Active(canvas, "spine_Loading"));
            // Hides the loop canvas so later tests find it closed.
            G.Do(() => CavLoadingEvent.Trigger(CavLoadingEventType.HideLoop));
            G.Run(0.1f);
            Assert.False(canvas.IsShow);
        }

        [Fact]
        public void C3_LongTutorialTransitionStartsStep2_UnlessLoggedOutMeanwhile()
        {
            var canvas = G.Do(() => Service<CanvasTutorialLoading>());
            G.Do(() => EventMGR.Subscribe<TutorialPart2Event>(this));
            try
            {
                // The long tutorial transition shows background B and the long title by 0.5 s.
                G.Do(() => TutorialLoadingEvent.Trigger(TutorialLoadingEventType.ShowTutorialTransition));
                G.Run(0.5f);
                Assert.True(canvas.IsShow);
                Assert.True(Active(canvas, "Img_TutorialBgB"));
                Assert.Equal("This may take a moment, please wait...", Node<Text>(canvas, "txt_LongTitle").text);
                // By 1.1 s in total, step 2 has started exactly once and the tutorial data has
                // been moved to step 2.
                G.Run(0.6f);
                Assert.Equal(1, step2Events);
                Assert.True(TutorialData.Inst.IsTutorial);
                Assert.Equal(2, TutorialData.Inst.TutorialStep);

                // IsTutorial is reset, so the test can see whether the second run starts step 2
                // again.
                TutorialData.Inst.IsTutorial = false;
                G.Do(() => TutorialLoadingEvent.Trigger(TutorialLoadingEventType.ShowTutorialTransition));
                G.Run(0.2f);
                // LoginAttemptSerial changes 0.2 s into the second transition, which counts as a
                // logout in the meantime. After a further second, step2Events is still 1 and
                // IsTutorial stays false, so the step-2 start is skipped.
                G.Do(() => CacheData.Inst.LoginAttemptSerial++);
                G.Run(1f);
                Assert.Equal(1, step2Events);
                Assert.False(TutorialData.Inst.IsTutorial);

                G.Do(() => TutorialLoadingEvent.Trigger(TutorialLoadingEventType.HideCanvas));
                G.Run(0.4f);
                Assert.False(canvas.IsShow);
            }
            finally
            {
                // Unsubscribes so the shared event manager stops calling this instance.
                G.Do(() => EventMGR.UnSubscribe<TutorialPart2Event>(this));
            }
        }

        [Fact]
        public void C3_NicknameTransitionNeedsTheLatchedFlag()
        {
            var canvas = G.Do(() => Service<CanvasTutorialLoading>());
            // Without the latched flag, the nickname transition does not open the canvas at all.
            G.Do(() => TutorialLoadingEvent.Trigger(TutorialLoadingEventType.ShowLoadingTransitionNickName));
            G.Run(0.1f);
            Assert.False(canvas.IsShow);
            G.Do(() =>
            {
                // The flag is latched and the transition asked for again in the same frame.
                TutorialLoadingEvent.Trigger(TutorialLoadingEventType.SetLoadingTransition, true);
                TutorialLoadingEvent.Trigger(TutorialLoadingEventType.ShowLoadingTransitionNickName);
            });
            G.Run(0.1f);
            // The start spine is active at 0.1 s and the end spine by 0.4 s. By 1.4 s the start
            // spine has been turned off.
            Assert.True(Active(canvas, "spine_NickNameBG_Start"));
            G.Run(0.3f);
            Assert.True(Active(canvas, "spine_NickNameBG_End"));
            G.Run(1f);
            Assert.False(Active(canvas, "spine_NickNameBG_Start"));
            G.Do(() => TutorialLoadingEvent.Trigger(TutorialLoadingEventType.HideCanvas));
            G.Run(0.4f);
            Assert.False(canvas.IsShow);
        }

        [Fact]
        public void C4_WaitingShowsWavesAndHides_TimesOutWithItsMessage()
        {
            var canvas = G.Do(() => Service<CanvasWatting>());
            G.Do(() => WaitingEvent.Trigger(WaitingEventType.StartWaiting));
            G.Run(0.3f);
            Assert.True(canvas.IsShow);
            // After 0.3 s the first wave letter has moved above y = 1, so the wave animation is
            // running.
            Assert.True(G.Do(() => canvas.transform.Find("txt_Watting/txt_Word00").GetComponent<RectTransform>().anchoredPosition.y) > 1f);
            // EndWaiting does not hide at once. The overlay is still up 0.1 s later and gone by
            // 0.3 s.
            G.Do(() => WaitingEvent.Trigger(WaitingEventType.EndWaiting));
            G.Run(0.1f);
            Assert.True(canvas.IsShow);
            G.Run(0.2f);
            Assert.False(canvas.IsShow);

            G.Do(() => WaitingEvent.Trigger(WaitingEventType.StartWaiting));
            // A wait left running is still shown at 14.9 s and closed by 15.1 s, with the timeout
            // text in the message box.
            G.Run(14.9f);
            Assert.True(canvas.IsShow);
            G.Run(0.2f);
            Assert.False(canvas.IsShow);
            Assert.Contains(G.Do(() => Service<CanvasMessageBox>().GetComponentsInChildren<Text>().Select(t => t.text).ToList()),
                t => t == "The wait timed out. Please try again later.");
        }

        [Fact]
        public void C4_RestartAfterEndKeepsOverlay_CloseDelayStartsNoTimeout()
        {
            var canvas = G.Do(() => Service<CanvasWatting>());
            G.Do(() =>
            {
                // Start, End, then Start with true, all in one frame. The end's delayed close does
                // not take the overlay down.
                WaitingEvent.Trigger(WaitingEventType.StartWaiting);
                WaitingEvent.Trigger(WaitingEventType.EndWaiting);
                WaitingEvent.Trigger(WaitingEventType.StartWaiting, true);
            });
            // 16 s runs past the 15 s timeout seen in the previous test, yet the overlay stays up,
            // so this start set no timeout.
            G.Run(16f);
            Assert.True(canvas.IsShow);
            // Only a new EndWaiting closes it, within 0.3 s.
            G.Do(() => WaitingEvent.Trigger(WaitingEventType.EndWaiting));
            G.Run(0.3f);
            Assert.False(canvas.IsShow);
        }

        [Fact]
        public void C5_SavedSettingsMuteAndSetVolume()
        {
            // Edits the live config object that InitAudio reads, then lets the re-init settle for
            // 0.2 s before any sound is set.
            var config = LocalConfig.Inst.GetData();
            try
            {
                config.LobbyMusic = false;
                config.LobbyEffectVolume = 0.4f;
                G.Do(() => SoundEvent.Trigger(SoundEventType.InitAudio));
                G.Run(0.2f);
                G.Do(() => SoundEvent.Trigger(SoundEventType.SetBGM, SceneType.Login));
                G.Do(() => SoundEvent.Trigger(SoundEventType.SetUI, SceneType.System, SoundStateType.PlayOneShot, "Confirm"));
                G.Run(0.1f);
                // With lobby music off, the login BGM source sits at volume 0. The UI one-shot
                // takes the saved effect volume of 0.4.
                Assert.Equal(0f, G.Do(() => SoundMGR.Inst.transform.Find("Music_bgm_Login").GetComponent<AudioSource>().volume));
                Assert.Equal(0.4f, G.Do(() => SoundMGR.Inst.transform.Find("UI_se_Confirm").GetComponent<AudioSource>().volume), 3);
                // A music state event sets the BGM volume to 0.7 at once, with no frame needed.
                G.Do(() => SoundEvent.Trigger(SoundEventType.SetUI, SceneType.System, SoundStateType.Music, musicState: true, musicVolume: 0.7f));
                Assert.Equal(0.7f, G.Do(() => SoundMGR.Inst.transform.Find("Music_bgm_Login").GetComponent<AudioSource>().volume), 3);
            }
            finally
            {
                // Puts back music on and full effect volume, and runs InitAudio again so the
                // sources match the config again.
                config.LobbyMusic = true;
                config.LobbyEffectVolume = 1f;
                G.Do(() => SoundEvent.Trigger(SoundEventType.InitAudio));
                G.Run(0.2f);
            }
        }

        [Fact]
        public void C6_SceneMusicLobbySeasonTrackAndStoreOverlay()
        {
            try
            {
                G.Do(() => SoundEvent.Trigger(SoundEventType.SetBGM, SceneType.Game));
                G.Run(0.1f);
                // Only one Music source plays in the game scene.
                Assert.Equal(new[] { "bgm_Game" }, Playing("Music"));

                // One season whose dates span any current time. The lobby BGM comes from its
                // LOBBY_BGM.
                G.Do(() => Seasons("[{\"Setting\":{\"SEASON_ID\":1,\"START_TIME\":\"2000/1/1\",\"END_TIME\":\"2100/1/1\",\"LOBBY_BGM\":\"SCENE07_BGM\"}}]"));
                G.Do(() => SoundEvent.Trigger(SoundEventType.SetBGM, SceneType.Lobby));
                G.Run(0.2f);
                Assert.Equal(new[] { "SCENE07_BGM" }, Playing("Music"));

                // The store track replaces the season track. Returning to the lobby brings the
                // season track back.
                G.Do(() => SoundEvent.Trigger(SoundEventType.SetStoreBGM, SceneType.Store));
                G.Run(0.1f);
                Assert.Equal(new[] { "bgm_store_BGM" }, Playing("Music"));
                G.Do(() => SoundEvent.Trigger(SoundEventType.SetStoreBGM, SceneType.Lobby));
                G.Run(0.1f);
                Assert.Equal(new[] { "SCENE07_BGM" }, Playing("Music"));
            }
            finally
            {
                // Clears the seasons so other lobby BGM checks use the default track.
                G.Do(() => Seasons("[]"));
            }
        }

        [Fact]
        public void C6_MissingLobbyAddressIsSkippedForTheSession_ChangeRefreshes()
        {
            try
            {
                // A LOBBY_BGM with no loadable address falls back to the default lobby track.
                G.Do(() => Seasons("[{\"Setting\":{\"SEASON_ID\":1,\"START_TIME\":\"2000/1/1\",\"END_TIME\":\"2100/1/1\",\"LOBBY_BGM\":\"QA_LOBBY_BGM_NOT_EXIST\"}}]"));
                G.Do(() => SoundEvent.Trigger(SoundEventType.SetBGM, SceneType.Lobby));
                G.Run(0.2f);
                Assert.Equal(new[] { "bgm_Lobby" }, Playing("Music"));

                G.Do(() => Seasons("[{\"Setting\":{\"SEASON_ID\":1,\"START_TIME\":\"2000/1/1\",\"END_TIME\":\"2100/1/1\",\"LOBBY_BGM\":\"SCENE08_BGM\"}}]"));
                // After the table changes, NotifyChanged makes the resolver use the new season
                // track.
                G.Do(() => LobbyBgmResolver.NotifyChanged());
                G.Run(0.2f);
                Assert.Equal(new[] { "SCENE08_BGM" }, Playing("Music"));

                // Changing back to the missing address and notifying gives the default track
                // again.
                G.Do(() => Seasons("[{\"Setting\":{\"SEASON_ID\":1,\"START_TIME\":\"2000/1/1\",\"END_TIME\":\"2100/1/1\",\"LOBBY_BGM\":\"QA_LOBBY_BGM_NOT_EXIST\"}}]"));
                G.Do(() => LobbyBgmResolver.NotifyChanged());
                G.Run(0.2f);
                Assert.Equal(new[] { "bgm_Lobby" }, Playing("Music"));
            }
            finally
            {
                G.Do(() => Seasons("[]"));
            }
        }

        [Fact]
        public void C7_EffectsAndUiSoundsPlayFromTheirLists()
        {
            G.Do(() =>
            {
                // Both sounds are started from their lists: "line_up" on the Sfx track and
                // "SwithClick" as a UI one-shot.
                SoundEvent.Trigger(SoundEventType.SetSFX, SceneType.Lobby, SoundStateType.Play, "line_up");
                SoundEvent.Trigger(SoundEventType.SetUI, SceneType.System, SoundStateType.PlayOneShot, "SwithClick");
            });
            G.Run(0.05f);
            Assert.Contains("se_line_up", Playing("Sfx"));
            Assert.Contains("se_SwithClick", Playing("UI"));
            // Turning effects off silences both the Sfx and UI tracks at once: Playing skips muted
            // and zero-volume sources.
            G.Do(() => SoundEvent.Trigger(SoundEventType.SetSFX, SceneType.Lobby, SoundStateType.Effect, effectState: false));
            Assert.Empty(Playing("Sfx"));
            Assert.Empty(Playing("UI"));
            // Turning effects back on at volume 1 makes the Sfx sound audible again.
            G.Do(() => SoundEvent.Trigger(SoundEventType.SetSFX, SceneType.Lobby, SoundStateType.Effect, effectState: true, effectVolume: 1f));
            Assert.Contains("se_line_up", Playing("Sfx"));

            // With newAudioSource the one-shot plays on its own Sfx_OneShot source. The engine's
            // screen dump shows it playing at volume 1, and stopped after 1.1 s.
            G.Do(() => SoundEvent.Trigger(SoundEventType.SetSFX, SceneType.Lobby, SoundStateType.PlayOneShot, "line_up", newAudioSource: true));
            Assert.Contains("Sfx_OneShot [Audio se_line_up playing vol=1]", G.Do(() => EngineHost.Screen("SoundMGR")));
            G.Run(1.1f);
            Assert.Contains("Sfx_OneShot [Audio se_line_up stopped", G.Do(() => EngineHost.Screen("SoundMGR")));
        }

        [Fact]
        public void C8_LobbyBackgroundShowsCharacterAndSwitchesVariant()
        {
            var canvas = G.Do(() => MonoSingleton<LobbyServiceLocator>.Inst.GetService<CanvasBackground>());
            G.Do(() =>
            {
                // The lobby is opened and a skin set in the same frame. After 0.2 s the canvas
                // shows the matching background sprite and FullBody skeleton, at y 290, playing
                // "idle" on track 0.
                LobbyEvent.Trigger(LobbyEventType.GoTo, LobbyTarget.Lobby);
                BackgroundEvent.Trigger(BackgroundEventType.SetCharacterSkin, 100013, "100013");
            });
            G.Run(0.2f);
            Assert.True(canvas.IsShow);
            Assert.Equal("home_bg_013", Node<Image>(canvas, "img_bg_Character").sprite.name);
            var spine = Node<SkeletonGraphic>(canvas, "Character/spineCharacter");
            Assert.Equal("100013_FullBody", spine.skeletonDataAsset.name);
            Assert.Equal(290f, G.Do(() => spine.rectTransform.anchoredPosition.y));
            Assert.Equal("idle", G.Do(() => spine.AnimationState.GetCurrent(0).Animation.Name));

            // Background 1 shows the rank variant and its top spine. Background 0 switches back to
            // the score variant. Both take effect without a frame.
            G.Do(() => BackgroundEvent.Trigger(BackgroundEventType.ChangeBackground, backgroundID: 1));
            Assert.True(Active(canvas, "bg_Rank"));
            Assert.False(Active(canvas, "bg_Score"));
            Assert.Equal("bg_top_rank", Node<SkeletonGraphic>(canvas, "spineBackgroundTop").skeletonDataAsset.name);
            G.Do(() => BackgroundEvent.Trigger(BackgroundEventType.ChangeBackground, backgroundID: 0));
            Assert.True(Active(canvas, "bg_Score"));
            Assert.False(Active(canvas, "bg_Rank"));

            // Leaving for the Character screen hides the canvas and empties animation track 0.
            G.Do(() => LobbyEvent.Trigger(LobbyEventType.GoTo, LobbyTarget.Character));
            Assert.False(canvas.IsShow);
            Assert.Null(G.Do(() => spine.AnimationState.GetCurrent(0)));
        }

        [Fact]
        public void C8_StaleSkinLoadDropped_ReloadUsesEquippedSkin_VoiceFollowsSettings()
        {
            var canvas = G.Do(() => MonoSingleton<LobbyServiceLocator>.Inst.GetService<CanvasBackground>());
            var spine = Node<SkeletonGraphic>(canvas, "Character/spineCharacter");
            var voice = Node<AudioSource>(canvas, "Character/spineCharacter");
            // Kept so the finally block can restore the account's character list.
            var before = CacheData.Inst.CharacterListInfo;
            try
            {
                G.Do(() =>
                {
                    LobbyEvent.Trigger(LobbyEventType.GoTo, LobbyTarget.Lobby);
                    // Two skin loads in one frame: only the later one (100002) is applied, along
                    // with its background.
                    BackgroundEvent.Trigger(BackgroundEventType.SetCharacterSkin, 100001, "100001");
                    BackgroundEvent.Trigger(BackgroundEventType.SetCharacterSkin, 100002, "100002");
                });
                G.Run(0.2f);
                Assert.Equal("100002_FullBody", spine.skeletonDataAsset.name);
                Assert.Equal("home_bg_002", Node<Image>(canvas, "img_bg_Character").sprite.name);

                // The equipped skin of character 100002 is 100003.
                CacheData.Inst.CharacterListInfo = new CharacterListInfo { Characters = { new CharacterDataInfo { CharacterID = 100002, SkinID = 100003 } } };
                // The reload for 100001 does not change the shown skin. The reload for 100002
                // shows the equipped skin 100003, not the 100004 passed in.
                G.Do(() => LobbyCharacterEvent.Trigger(LobbyCharacterEventType.ReloadCharacterList, characterID: 100001, characterSkin: 100004));
                G.Do(() => LobbyCharacterEvent.Trigger(LobbyCharacterEventType.ReloadCharacterList, characterID: 100002, characterSkin: 100004));
                G.Run(0.2f);
                Assert.Equal("100003_FullBody", spine.skeletonDataAsset.name);

                // The character voice is an AudioSource on the spine node. It follows the effect
                // on/off state and the effect volume.
                G.Do(() => SoundEvent.Trigger(SoundEventType.SetUI, SceneType.None, SoundStateType.EffectState, effectState: false));
                Assert.True(voice.mute);
                G.Do(() => SoundEvent.Trigger(SoundEventType.SetUI, SceneType.None, SoundStateType.EffectVolume, effectVolume: 0.25f));
                Assert.Equal(0.25f, voice.volume, 3);
            }
            finally
            {
                CacheData.Inst.CharacterListInfo = before;
                G.Do(() =>
                {
                    // Turns effects back on at full volume and leaves the lobby, so later tests
                    // start with sound on and the background hidden.
                    SoundEvent.Trigger(SoundEventType.SetUI, SceneType.None, SoundStateType.EffectState, effectState: true);
                    SoundEvent.Trigger(SoundEventType.SetUI, SceneType.None, SoundStateType.EffectVolume, effectVolume: 1f);
                    LobbyEvent.Trigger(LobbyEventType.GoTo, LobbyTarget.Character);
                });
            }
        }

        [Fact]
        public void C9_AbnormalWindowLetterboxes_TabletScalesCanvasAndLoopLoading()
        {
            // The ScreenAdapterService camera is the main camera and the tutorial canvas's world
            // camera. Canvases scale from 1080×1920 with match 0.5.
            var camera = G.Do(() => Service<ScreenAdapterService>().GetComponent<Camera>());
            Assert.Same(camera, G.Do(() => Camera.main));
            Assert.Same(camera, G.Do(() => Service<CanvasTutorialLoading>().GetComponent<Canvas>().worldCamera));
            Assert.Equal((new Vector2(1080, 1920), 0.5f), G.Do(() => (Service<CanvasTutorialLoading>().GetComponent<CanvasScaler>().referenceResolution, Service<CanvasTutorialLoading>().GetComponent<CanvasScaler>().matchWidthOrHeight)));
            // 畫面重建如啟動時：BaseServiceInitializer 與 BaseMGR 的登記
            void Rebuild() => G.Do(() =>
            {
                var locator = MonoSingleton<BaseServiceLocator>.Inst;
                locator.RegisterMono<CanvasLoopLoading>(null);
                locator.GetService<CanvasLoopLoading>().HideCanvas();
                locator.RegisterMono<CanvasTutorialLoading>(null);
                locator.GetService<CanvasTutorialLoading>().HideCanvas();
            });
            try
            {
                // At landscape 1920×1080 the view is letterboxed: width = (1080/1920) /
                // (1920/1080) = 0.5625 / 1.7778 ≈ 0.3164, centred at x ≈ 0.3418. The clear camera
                // fills the bars.
                G.Do(() => Screen.SetResolution(1920, 1080, true));
                G.Run(0.05f);
                var rect = G.Do(() => camera.rect);
                Assert.Equal(0.3164f, rect.width, 3);
                Assert.Equal((1f - rect.width) / 2f, rect.x, 3);
                Assert.True(G.Do(() => camera.transform.Find("[LetterboxClearCamera]").GetComponent<Camera>().enabled));

                // At tablet 1536×2048 (aspect 0.75, wider than 0.5625) the view fills the screen
                // and the clear camera is off.
                G.Do(() => Screen.SetResolution(1536, 2048, true));
                G.Run(0.05f);
                Assert.Equal(new Rect(0, 0, 1, 1), G.Do(() => camera.rect));
                Assert.False(G.Do(() => camera.transform.Find("[LetterboxClearCamera]").GetComponent<Camera>().enabled));
                // After a rebuild the tutorial canvas uses the screen size as its reference. The
                // loop loader's spine and logo are scaled by 1536/1080 ≈ 1.422.
                Rebuild();
                Assert.Equal(new Vector2(1536, 2048), G.Do(() => Service<CanvasTutorialLoading>().GetComponent<CanvasScaler>().referenceResolution));
                var loop = G.Do(() => Service<CanvasLoopLoading>());
                Assert.Equal(1536f / 1080f, Node<SkeletonGraphic>(loop, "spine_Loading").transform.localScale.x, 3);
                Assert.Equal(1536f / 1080f, Node<RectTransform>(loop, "img_Logo").localScale.y, 3);
            }
            finally
            {
                // Goes back to 1080×1920 and rebuilds, so the canvases regain their boot-time
                // scaling.
                G.Do(() => Screen.SetResolution(1080, 1920, true));
                Rebuild();
                G.Run(0.05f);
            }
            // Back at the base resolution, the loop spine's scale returns to 1.
            Assert.Equal(1f, Node<SkeletonGraphic>(G.Do(() => Service<CanvasLoopLoading>()), "spine_Loading").transform.localScale.x);
        }
    }
}
