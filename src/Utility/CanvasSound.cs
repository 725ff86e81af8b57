/*
 * Plays and switches music, sound effects and UI sounds in response to SoundEvent messages, and
 * hands all playback, mute and volume work to SoundMGR. Sound lists load from Addressables into
 * serialized fields, and each request picks a list by scene type and then an entry by id.
 * Background music plays on one persistent AudioSource. A separate store track keeps that source
 * muted while it plays. Lobby music has its own path: a key from LobbyBgmResolver is checked,
 * loaded through Addressables and held until replaced, with sequence and session numbers
 * discarding stale loads and the default "Lobby" entry as the fallback. Lobby music is resolved
 * again every 60 unscaled seconds and whenever the resolver raises Changed.
 */
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.CompilerServices;
using UnityEngine.AddressableAssets;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Utility.Event;
using Utility.Extensions;
using Utility.Singleton;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Utility
{
    /// <summary>
    /// Receives SoundEvent through EventMGR once RegisterEvent has run. The list fields below stay
    /// at their inspector value until their Addressable load succeeds, and the methods that read
    /// them check for null before use.
    /// </summary>
    public class CanvasSound : BaseUIController, IEventListener<SoundEvent>
    {
        [SerializeField] private SoundListSO _soundListBGM;
        [SerializeField] private SoundListSO _soundListSystemSfx;
        [SerializeField] private SoundListSO _soundListLobbySfx;
        [SerializeField] private SoundListSO _soundListGameSfx;
        [SerializeField] private SoundListSO _soundListLobbyUI;
        [SerializeField] private SoundListSO _soundListGameUI;
        [SerializeField] private SoundListSO _soundListSystemUI;
        [SerializeField] private SoundListSO _defualListSystemUI;
        [SerializeField] private AudioSource _currentAudioSourceBGM;
        [SerializeField] private AudioSource _currentStoreBGM;
        /// <summary>
        /// Keeps every handle started by LoadSoundList so that OnDestroy can release each one.
        /// Calling LoadAddressable twice adds a second set of handles, and those are released too.
        /// </summary>
        private readonly List<AsyncOperationHandle<SoundListSO>> _addressableHandles = new List<AsyncOperationHandle<SoundListSO>>();
        /// <summary>
        /// SetSFX reassigns this from the scene type on each call. Scene types without an
        /// assignment keep the list picked last, so a Login or Gacha request looks its id up in
        /// whichever list the previous call chose.
        /// </summary>
        [SerializeField] private SoundListSO _currentSoundListSFX;
        /// <summary>
        /// SetUI reassigns this for System, Lobby and Game only. Any other scene type reuses the
        /// list from the previous call.
        /// </summary>
        [SerializeField] private SoundListSO _currentSoundListUI;

        [Header("大廳 BGM 輪播狀態")]
        const float LobbyBgmCheckInterval = 60f;
        /// <summary>
        /// True only while lobby music owns the background source. PlayLobbyMusic sets it, and
        /// SetMusic and SetGameBGM clear it when they start another track. Update,
        /// RefreshLobbyMusic and the load callbacks all check it before acting.
        /// </summary>
        bool _isLobbyMusic;
        /// <summary>
        /// Key of the lobby clip currently assigned to the background source. Null means the
        /// default "Lobby" entry from the BGM list.
        /// </summary>
        string _lobbyPlayingKey;
        /// <summary>
        /// Filtered key that PlayLobbyMusic last asked for, or null when it fell back to the
        /// default. RefreshLobbyMusic compares a fresh resolution against it, and OnLobbyClipFailed
        /// clears it when that key fails.
        /// </summary>
        string _lobbyWantedKey;
        /// <summary>
        /// The held key and handle form a pair for the one loaded lobby clip kept in memory.
        /// ReleaseLobbyHeld frees the handle and clears both together.
        /// </summary>
        string _lobbyHeldKey;
        AsyncOperationHandle<AudioClip> _lobbyHeldHandle;
        /// <summary>
        /// Key and resolver session of the load in flight. LoadLobbyClip uses them to skip a
        /// duplicate request for the same key.
        /// </summary>
        string _lobbyLoadingKey;
        int _lobbyLoadingSession;
        /// <summary>
        /// Each new load takes the next value. CancelLobbyLoad and OnDestroy also bump it, so any
        /// callback carrying an older number is ignored.
        /// </summary>
        int _lobbyLoadSeq;
        /// <summary>
        /// Keys whose address had no resource location. They are skipped until the resolver session
        /// changes.
        /// </summary>
        readonly HashSet<string> _lobbyFailedKeys = new HashSet<string>();
        /// <summary>
        /// Keys whose asset load itself failed. They are cleared on session change and also each
        /// time SetMusic enters the lobby, so they get another try.
        /// </summary>
        readonly HashSet<string> _lobbyLoadFailedKeys = new HashSet<string>();
        /// <summary>
        /// Resolver session that the two failed-key sets belong to.
        /// </summary>
        int _lobbyFailedSession;
        float _lobbyCheckTimer = LobbyBgmCheckInterval;

        // 大廳音樂播放中，每 60 秒重新檢查一次應播放的大廳曲。
        private void Update()
        {
            if (!_isLobbyMusic)
            {
                return;
            }

            // Update counts down only while lobby music is active, so the timer does not advance
            // elsewhere.
            _lobbyCheckTimer -= Time.unscaledDeltaTime;

            if (_lobbyCheckTimer > 0f)
            {
                return;
            }

            // The timer resets to the full interval rather than carrying the overshoot. For
            // example, a 0.02 s frame with 0.01 s left reaches -0.01 and restarts at 60, not
            // 59.99.
            _lobbyCheckTimer = LobbyBgmCheckInterval;
            RefreshLobbyMusic();
        }

        /// <summary>
        /// Two independent switches run on every event: the first acts on Type (loading and
        /// playback), the second on StateType (mute and volume). States such as Play or PlayOneShot
        /// match nothing in the second switch, so one event can play a sound and change settings
        /// only when its StateType is a settings value.
        /// </summary>
        public void OnEventTrigger(SoundEvent events)
        {
            switch (events.Type)
            {
                case SoundEventType.InitAudio:
                    LoadAddressable();
                    break;
                case SoundEventType.SetStoreBGM:
                    SetStore(events.SceneType, events.IsStoreToLobby);
                    break;
                case SoundEventType.SetBGM:
                    SetMusic(events.SceneType, events.IsStoreToLobby, events.ClipInfo);
                    break;
                case SoundEventType.SetSFX:
                    // SetSFX receives no sound list here. AdvSetSFX passes the caller's list but
                    // no ClipInfo, and that list is only used for SceneType.UserInterface.
                    SetSFX(events.SceneType, events.StateType, events.ID, events.Loop, null,
                        events.ClipInfo, events.NewAudioSource);
                    break;
                case SoundEventType.AdvSetSFX:
                    SetSFX(events.SceneType, events.StateType, events.ID, events.Loop,
                        events.CurrentSoundList);
                    break;
                case SoundEventType.SetUI:
                    SetUI(events.SceneType, events.StateType, events.ID, events.Loop,
                        events.NewAudioSource);
                    break;
            }

            // Effect and Music apply the mute flag together with a volume. EffectVolume and
            // MusicVolume change only the level and leave mute as it is.
            switch (events.StateType)
            {
                case SoundStateType.Effect:
                    SetMuteEffect(events.EffectState, events.EffectVolume);
                    break;
                case SoundStateType.Music:
                    SetMuteMusic(events.MusicState, events.MusicVolume);
                    break;
                case SoundStateType.EffectVolume:
                    SetEffectVolume(events.EffectVolume);
                    break;
                case SoundStateType.MusicVolume:
                    SetMusicVolume(events.MusicVolume);
                    break;
            }
        }

        /// <summary>
        /// Loads only the default system UI list, which SetUI uses for six common button ids. This
        /// is separate from the seven lists that LoadAddressable starts.
        /// </summary>
        public void InitializeAddressable()
        {
            LoadSoundList("SoundListDefualSystemUI", OnSoundListDefualtSystemUICompleted);
        }

        /// <summary>
        /// 主動載入可尋址資源
        /// </summary>
        public void LoadAddressable()
        {
            // Stored lobby mute and volume settings are applied before any list loads, so they are
            // already in place when the first sound plays.
            var localConfigInfo = LocalConfig.Inst.GetData();

            SetMuteEffect(localConfigInfo.LobbyEffect, localConfigInfo.LobbyEffectVolume);
            SetMuteMusic(localConfigInfo.LobbyMusic, localConfigInfo.LobbyMusicVolume);

            // All seven loads start at once and may finish in any order. Each callback fills only
            // its own field, and only the BGM callback raises a launch event.
            LoadSoundList("SoundListBGM", OnSoundListBGMCompleted);
            LoadSoundList("SoundListGameSFX", OnSoundListGameSFXCompleted);
            LoadSoundList("SoundListGameUI", OnSoundListGameUICompleted);
            LoadSoundList("SoundListLobbySFX", OnSoundListLobbySFXCompleted);
            LoadSoundList("SoundListLobbyUI", OnSoundListLobbyUICompleted);
            LoadSoundList("SoundListSystemSFX", OnSoundListSystemSFXCompleted);
            LoadSoundList("SoundListSystemUI", OnSoundListSystemUICompleted);
        }

        protected override void RegisterEvent()
        {
            base.RegisterEvent();
            EventMGR.Subscribe(this);
            // 大廳曲來源變更時刷新當前的大廳曲。
            LobbyBgmResolver.Changed -= RefreshLobbyMusic;
            LobbyBgmResolver.Changed += RefreshLobbyMusic;
        }

        protected override void UnregisterEvent()
        {
            base.UnregisterEvent();
            EventMGR.UnSubscribe(this);
            LobbyBgmResolver.Changed -= RefreshLobbyMusic;
        }

        protected override void InitializeData()
        {
            base.InitializeData();
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Because this reference is dropped first, ReleaseLobbyHeld below finds no source to
            // disable and only frees the held handle.
            _currentAudioSourceBGM = null;
            // Releases the sound list assets loaded by LoadSoundList and LoadAddressable.
            ReleaseAddressableHandles();
            // 作廢在途的可尋址載入，再放掉已持有的大廳曲。
            _lobbyLoadSeq++;
            _lobbyLoadingKey = null;
            ReleaseLobbyHeld();
        }

        private void LoadSoundList(string key, System.Action<AsyncOperationHandle<SoundListSO>> onCompleted)
        {
            // The handle is recorded before its callback is attached, so it is released in
            // OnDestroy whether or not the load ever succeeds.
            AsyncOperationHandle<SoundListSO> handle = Addressables.LoadAssetAsync<SoundListSO>(key);
            _addressableHandles.Add(handle);
            handle.Completed += onCompleted;
        }

        private void ReleaseAddressableHandles()
        {
            foreach (var handle in _addressableHandles)
            {
                // Handles that are no longer valid are skipped rather than passed to
                // Addressables.Release.
                if (handle.IsValid())
                {
                    Addressables.Release(handle);
                }
            }
            _addressableHandles.Clear();
        }
        
        private void SetMusicVolume(float volume)
        {
            SoundMGR.Inst.SetVolumeMusic(volume);
        }

        /// <summary>
        /// A single effect volume drives both the UI track and the SFX track.
        /// </summary>
        private void SetEffectVolume(float volume)
        {
            SoundMGR.Inst.SetVolumeUI(volume);
            SoundMGR.Inst.SetVolumeSfx(volume);
        }

        /// <summary>
        /// 設定音效靜音
        /// </summary>
        /// <param name="state">true:不靜音 false:靜音</param>
        /// <param name="volume">音量</param>
        private void SetMuteEffect(bool state = true, float volume = 0)
        {
            if (!state)
            {
                SoundMGR.Inst.MuteSfx();
                SoundMGR.Inst.MuteUI();
            }
            else
            {
                SoundMGR.Inst.UnmuteSfx(volume);
                SoundMGR.Inst.UnmuteUI(volume);
            }
        }

        /// <summary>
        /// 設定音樂靜音
        /// </summary>
        /// <param name="state">true:不靜音 false:靜音</param>
        /// <param name="volume">音量</param>
        private void SetMuteMusic(bool state = true, float volume = 0)
        {
            if (!state)
            {
                SoundMGR.Inst.MuteMusic();
            }
            else
            {
                SoundMGR.Inst.UnmuteMusic(volume);
            }
        }

        /// <summary>
        /// Looks up a BGM entry for the scene, but only Store actually starts a track here. Any
        /// other scene that has an entry restores the main background music and shuts the store
        /// track. Scenes missing from the switch, such as Club, leave the entry null and change
        /// nothing.
        /// </summary>
        private void SetStore(SceneType sceneType, bool isStoreToLobby)
        {
            if (_soundListBGM == null)
            {
                return;
            }

            ClipInfo clipinfo = null;
            switch (sceneType)
            {
                case SceneType.Lobby:
                    clipinfo = _soundListBGM.ReadData("Lobby");
                    break;
                case SceneType.Gacha:
                    clipinfo = _soundListBGM.ReadData("GachaBGM");
                    break;
                case SceneType.Login:
                    clipinfo = _soundListBGM.ReadData("Login");
                    break;
                case SceneType.Game:
                    clipinfo = _soundListBGM.ReadData("Game");
                    break;
                case SceneType.Transition:
                    clipinfo = _soundListBGM.ReadData("Transition");
                    break;
                case SceneType.Result:
                    clipinfo = _soundListBGM.ReadData("Result");
                    break;
                case SceneType.Loading:
                    clipinfo = _soundListBGM.ReadData("Loading");
                    break;   
                case SceneType.Store:
                    clipinfo = _soundListBGM.ReadData("store_BGM");
                    break;
                case SceneType.RankingMatch:
                    clipinfo = _soundListBGM.ReadData("RankingMatch");
                    break;
            }

            // For scenes other than Store, the entry only confirms the scene is known; its clip is
            // not played by this method.
            if (!clipinfo.IsNull())
            {
                if (sceneType != SceneType.Store)
                {
                    SoundMGR.Inst.UnmuteSound(_currentAudioSourceBGM);
                    if (_currentStoreBGM != null)
                    {
                        UnmuteAndDisable(_currentStoreBGM);
                    }
                    _currentStoreBGM = null;
                    // 離開商店回到大廳時，刷新大廳曲。
                    if (sceneType == SceneType.Lobby)
                    {
                        // The store track was cleared just above, so IsStorePlaying no longer
                        // blocks the refresh. It still does nothing unless lobby music is active.
                        RefreshLobbyMusic();
                    }
                    return;
                }

                // The main background source is muted rather than stopped, so it carries on from
                // where it was once the store is left.
                SoundMGR.Inst.MuteSound(_currentAudioSourceBGM);
                // 商店音軌已不在播放此曲時引用已失效，放掉它再建新的。
                if (_currentStoreBGM != null && !IsPlayingClip(_currentStoreBGM, clipinfo.Clip))
                {
                    _currentStoreBGM = null;
                }
                // A new store track starts only when none is still playing this clip. A store
                // track that is still playing is reused, so it does not restart from the
                // beginning.
                if (_currentStoreBGM == null)
                {
                    SoundMGRPlayOptions options = SoundMGRPlayOptions.DefaultMusic;
                    options.ID = clipinfo.ID;
                    options.Persistent = true;
                    options.Loop = true;
                    _currentStoreBGM = SoundMGR.Inst.PlaySound(clipinfo.Clip, options);
                }
                // Unmutes the store track as well when it is reused.
                SoundMGR.Inst.UnmuteSound(_currentStoreBGM);
            }
        }

        // 音源存在、啟用中、掛著指定曲目且正在播放。
        private static bool IsPlayingClip(AudioSource source, AudioClip clip)
        {
            // All four conditions must hold. A paused or disabled source that still has the right
            // clip returns false, and callers treat that as needing a fresh source.
            return source != null && source.isActiveAndEnabled
                && source.clip == clip && source.isPlaying;
        }

        /// <summary>
        /// 商店音軌正在播放時要壓住背景曲，避免疊兩條音樂；否則解除背景曲禁音。
        /// </summary>
        private void SyncBgmMuteWithStore()
        {
            // Does nothing when there is no background source to mute or unmute.
            if (_currentAudioSourceBGM == null)
            {
                return;
            }

            // Same test as IsStorePlaying: a store track that exists but is stopped or disabled
            // does not mute the background music.
            if (_currentStoreBGM != null && _currentStoreBGM.isActiveAndEnabled
                && _currentStoreBGM.isPlaying)
            {
                SoundMGR.Inst.MuteSound(_currentAudioSourceBGM);
            }
            else
            {
                SoundMGR.Inst.UnmuteSound(_currentAudioSourceBGM);
            }
        }

        /// <summary>
        /// 關掉音源。先解除禁音再關。
        /// </summary>
        private static void UnmuteAndDisable(AudioSource source)
        {
            // Callers drop their reference to the source right after this call.
            SoundMGR.Inst.UnmuteSound(source);
            SoundMGR.Inst.DisableSound(source);
        }

        /// <summary>
        /// 播放指定的背景音，取代目前的背景音軌。
        /// </summary>
        private void SetGameBGM(ClipInfo clipInfo)
        {
            if (!clipInfo.IsNull())
            {
                // 離開大廳輪播狀態。
                _isLobbyMusic = false;

                // The existing background source is always shut down, so the clip restarts even
                // when it is the same one.
                if (_currentAudioSourceBGM != null)
                {
                    UnmuteAndDisable(_currentAudioSourceBGM);
                    _currentAudioSourceBGM = null;
                }

                SoundMGRPlayOptions options = SoundMGRPlayOptions.DefaultMusic;
                options.ID = clipInfo.ID;
                options.Persistent = true;
                options.Loop = true;

                if (_currentAudioSourceBGM == null)
                {
                    _currentAudioSourceBGM = SoundMGR.Inst.PlaySound(clipInfo.Clip, options);
                }

                SyncBgmMuteWithStore();
            }
        }

        /// <summary>
        /// 播放場景對應的背景音。關掉現有音軌時先解除禁音再關。
        /// </summary>
        private void SetMusic(SceneType sceneType, bool isStoreToLobby = false, ClipInfo clipInfo = null)
        {
            if (_soundListBGM == null)
            {
                return;
            }

            // 大廳背景曲另走大廳曲的載入流程。
            if (sceneType == SceneType.Lobby)
            {
                // 重新進大廳：曾載入失敗的曲目再給一次機會。
                _lobbyLoadFailedKeys.Clear();
                PlayLobbyMusic();
                return;
            }

            ClipInfo clipinfo = null;
            switch (sceneType)
            {
                case SceneType.Gacha:
                    clipinfo = _soundListBGM.ReadData("GachaBGM");
                    break;
                case SceneType.Login:
                    clipinfo = _soundListBGM.ReadData("Login");
                    break;
                case SceneType.Game:
                    clipinfo = _soundListBGM.ReadData("Game");
                    break;
                case SceneType.Transition:
                    clipinfo = _soundListBGM.ReadData("Transition");
                    break;
                case SceneType.Result:
                    clipinfo = _soundListBGM.ReadData("Result");
                    break;
                case SceneType.Loading:
                    clipinfo = _soundListBGM.ReadData("Loading");
                    break;
                case SceneType.SetNickname:
                    clipinfo = _soundListBGM.ReadData("SetNickname");
                    break;
                case SceneType.NewTutorial:
                    clipinfo = _soundListBGM.ReadData("NewTutorial");
                    break;
                case SceneType.RankingMatch:
                    clipinfo = _soundListBGM.ReadData("RankingMatch");
                    break;
                case SceneType.GetCharacter:
                    clipinfo = _soundListBGM.ReadData("GetCharacter");
                    break;
                case SceneType.Story:
                    clipinfo = _soundListBGM.ReadData("story_BGM");
                    break;
                case SceneType.StoryCharacter:
                    clipinfo = _soundListBGM.ReadData("character_story_BGM");
                    break;
                case SceneType.Club:
                    clipinfo = _soundListBGM.ReadData("Club_BGM");
                    break;
                case SceneType.SpacialBGM:
                    clipinfo = clipInfo;
                    break;
            }

            // Unlike the lobby path, this always stops the current background source and starts a
            // new one, even when the clip has not changed.
            if (!clipinfo.IsNull())
            {
                // 非大廳路徑：離開大廳輪播狀態。
                _isLobbyMusic = false;

                if (_currentAudioSourceBGM != null)
                {
                    UnmuteAndDisable(_currentAudioSourceBGM);
                    _currentAudioSourceBGM = null;
                }

                SoundMGRPlayOptions options = SoundMGRPlayOptions.DefaultMusic;
                options.ID = clipinfo.ID;
                options.Persistent = true;
                // GetCharacter is the only scene whose music plays once; every other scene loops.
                if (sceneType == SceneType.GetCharacter)
                {
                    options.Loop = false;
                }
                else
                {
                    options.Loop = true;
                }

                if (_currentAudioSourceBGM == null)
                {
                    _currentAudioSourceBGM = SoundMGR.Inst.PlaySound(clipinfo.Clip, options);
                }

                // When a store track is playing, the new background source is muted straight away.
                SyncBgmMuteWithStore();
            }
        }

        // ---- 大廳 BGM ----
        // 依 LobbyBgmResolver 決定大廳曲，取不到或載入失敗時回退預設大廳曲。
        private void PlayLobbyMusic()
        {
            _isLobbyMusic = true;
            // 重設檢查計時器。
            _lobbyCheckTimer = LobbyBgmCheckInterval;
            string key = ResolveLobbyKey();
            _lobbyWantedKey = key;
            if (key == null)
            {
                // Invalidates any pending load so a late result cannot replace the default clip.
                CancelLobbyLoad();
                PlayLobbyClip(null, DefaultLobbyClip());
                return;
            }
            if (key == _lobbyHeldKey && _lobbyHeldHandle.IsValid()
                && _lobbyHeldHandle.Result != null)
            {
                // 已持有這首曲，直接播放。
                CancelLobbyLoad();
                PlayLobbyClip(key, _lobbyHeldHandle.Result);
                return;
            }
            if (!IsLobbyClipPlaying())
            {
                // 目前沒在播大廳曲時先播預設大廳曲，避免非同步載入期間無聲。
                PlayLobbyClip(null, DefaultLobbyClip());
            }
            // A pending load is not cancelled here. LoadLobbyClip bumps the sequence for a
            // different key, which supersedes the older load.
            LoadLobbyClip(key);
        }

        /// <summary>
        /// 解算出的大廳曲有變化時才重新播放；商店音樂播放中不處理。
        /// </summary>
        private void RefreshLobbyMusic()
        {
            // The Unity null check is true after the component is destroyed, which covers Changed
            // callbacks that arrive afterwards. While the store track plays, the lobby check is
            // left for when SetStore returns to the lobby.
            if (this == null || _soundListBGM == null || !_isLobbyMusic || IsStorePlaying())
            {
                return;
            }
            // Compares filtered keys. When key X failed, OnLobbyClipFailed set the wanted key to
            // null and ResolveLobbyKey now also returns null for X, so the default is not
            // restarted on every check.
            if (ResolveLobbyKey() == _lobbyWantedKey)
            {
                return;
            }
            PlayLobbyMusic();
        }

        // 失敗過的曲目在同一場次內不再使用，換場次後清除標記。
        private string ResolveLobbyKey()
        {
            if (_lobbyFailedSession != LobbyBgmResolver.Session)
            {
                _lobbyFailedKeys.Clear();
                _lobbyLoadFailedKeys.Clear();
                _lobbyFailedSession = LobbyBgmResolver.Session;
            }

            // Returns null when the resolver gives no key or the key is in either failed set.
            // Callers treat null as "play the default Lobby entry".
            string key = LobbyBgmResolver.Resolve();
            return key != null && !_lobbyFailedKeys.Contains(key) && !_lobbyLoadFailedKeys.Contains(key) ? key : null;
        }

        private ClipInfo DefaultLobbyClip()
        {
            return _soundListBGM == null ? null : _soundListBGM.ReadData("Lobby");
        }

        /// <summary>
        /// Null when the BGM list or its "Lobby" entry is missing.
        /// </summary>
        private AudioClip DefaultLobbyAudioClip()
        {
            ClipInfo info = DefaultLobbyClip();
            return info.IsNull() ? null : info.Clip;
        }

        /// <summary>
        /// 判斷背景音源是否正在播放目前的大廳曲。
        /// </summary>
        private bool IsLobbyClipPlaying()
        {
            if (_currentAudioSourceBGM == null)
            {
                return false;
            }
            // Works out the expected clip: the default when the playing key is null, the held clip
            // when the playing key matches the held one, and otherwise null, which makes the
            // result false.
            AudioClip clip = _lobbyPlayingKey == null
                ? DefaultLobbyAudioClip()
                : (_lobbyPlayingKey == _lobbyHeldKey && _lobbyHeldHandle.IsValid()
                    ? _lobbyHeldHandle.Result : null);
            return clip != null && IsPlayingClip(_currentAudioSourceBGM, clip);
        }

        private bool IsStorePlaying()
        {
            // Same test that SyncBgmMuteWithStore uses to decide whether to mute the background
            // source.
            return _currentStoreBGM != null && _currentStoreBGM.isActiveAndEnabled && _currentStoreBGM.isPlaying;
        }

        private void PlayLobbyClip(string key, ClipInfo info)
        {
            // A missing entry, such as a BGM list with no "Lobby" row, leaves the current music
            // unchanged.
            if (info.IsNull())
            {
                return;
            }
            PlayLobbyClip(key, info.Clip);
        }

        /// <summary>
        /// 在持久背景音源上播放指定大廳曲。
        /// </summary>
        private void PlayLobbyClip(string key, AudioClip clip)
        {
            // A null clip returns before the playing key is changed.
            if (clip == null)
            {
                return;
            }
            // The key is recorded even when the existing source is reused below.
            _lobbyPlayingKey = key;
            // If the source already plays this clip, it is kept, so asking again for the same
            // lobby clip does not restart it.
            if (!IsPlayingClip(_currentAudioSourceBGM, clip))
            {
                if (_currentAudioSourceBGM != null)
                {
                    UnmuteAndDisable(_currentAudioSourceBGM);
                    _currentAudioSourceBGM = null;
                }
                ClipInfo def = DefaultLobbyClip();
                SoundMGRPlayOptions options = SoundMGRPlayOptions.DefaultMusic;
                // Every lobby clip, default or loaded, uses the default Lobby entry's ID, or 0
                // when that entry is missing.
                options.ID = def.IsNull() ? 0 : def.ID;
                options.Persistent = true;
                options.Loop = true;
                _currentAudioSourceBGM = SoundMGR.Inst.PlaySound(clip, options);
            }
            SyncBgmMuteWithStore();
            // 放掉已不在播放的持有曲。
            if (_lobbyHeldKey != null && _lobbyHeldKey != key)
            {
                ReleaseLobbyHeld();
            }
        }

        /// <summary>
        /// Runs in two steps: first it checks that the address has an AudioClip location, then it
        /// loads the asset. A missing address and a failed load go to different failed sets.
        /// </summary>
        private void LoadLobbyClip(string key)
        {
            // 同一場次中同一首曲已在載入中時不重複載入。
            if (key == _lobbyLoadingKey && _lobbyLoadingSession == LobbyBgmResolver.Session)
            {
                return;
            }
            // 遞增序號，過期的完成回呼會被忽略。
            int seq = ++_lobbyLoadSeq;
            int session = LobbyBgmResolver.Session;
            _lobbyLoadingKey = key;
            _lobbyLoadingSession = session;
            var locations = Addressables.LoadResourceLocationsAsync(key, typeof(AudioClip));
            locations.Completed += result =>
            {
                bool exists = result.Status == AsyncOperationStatus.Succeeded
                    && result.Result != null && result.Result.Count > 0;
                // The locations handle is released as soon as its result has been read, before the
                // stale check, so it is freed on every path.
                Addressables.Release(result);
                if (!IsCurrentLobbyLoad(seq, session))
                {
                    return;
                }
                if (!exists)
                {
                    Debug.LogError($"[CanvasSound] #4784 大廳曲 address 不存在：{key}，改放 Lobby");
                    // The key goes into the not-found set, which lasts for the rest of the
                    // resolver session.
                    OnLobbyClipFailed(key, _lobbyFailedKeys);
                    return;
                }
                AsyncOperationHandle<AudioClip> load = Addressables.LoadAssetAsync<AudioClip>(key);
                // The captured seq and session let OnLobbyClipLoaded tell whether this load is
                // still the current one.
                load.Completed += handle => OnLobbyClipLoaded(key, seq, session, handle);
            };
        }

        private bool IsCurrentLobbyLoad(int seq, int session)
        {
            // False after the component is destroyed, after a newer load or a cancel, or once the
            // resolver session has moved on.
            return this != null && seq == _lobbyLoadSeq && session == LobbyBgmResolver.Session;
        }

        private void OnLobbyClipLoaded(string key, int seq, int session, AsyncOperationHandle<AudioClip> handle)
        {
            if (!IsCurrentLobbyLoad(seq, session))
            {
                // 已被取代或跨場次：只釋放控制代碼。
                if (handle.IsValid())
                {
                    Addressables.Release(handle);
                }
                return;
            }
            // Clearing the loading key lets the same key be requested again later.
            _lobbyLoadingKey = null;
            if (handle.Status != AsyncOperationStatus.Succeeded || handle.Result == null)
            {
                Debug.LogError($"[CanvasSound] #4784 大廳曲載入失敗：{key}，改放 Lobby\n{handle.OperationException}");
                // 載入失敗的曲目在重新進大廳時會再試。
                if (handle.IsValid())
                {
                    Addressables.Release(handle);
                }
                OnLobbyClipFailed(key, _lobbyLoadFailedKeys);
                return;
            }
            // Any clip held before is released first. If it was the one on the background source,
            // that source is disabled here, and PlayLobbyClip below starts a new one.
            ReleaseLobbyHeld();
            _lobbyHeldKey = key;
            _lobbyHeldHandle = handle;
            // A clip that is no longer wanted, or arrives after lobby music has ended, is still
            // kept as held, so PlayLobbyMusic can use it at once if that key comes back.
            if (_isLobbyMusic && _lobbyWantedKey == key)
            {
                PlayLobbyClip(key, handle.Result);
            }
        }

        /// <summary>
        /// The set passed in decides how long the key is skipped: the not-found set until the
        /// session changes, the load-failed set also until the next entry to the lobby.
        /// </summary>
        private void OnLobbyClipFailed(string key, HashSet<string> failedKeys)
        {
            _lobbyLoadingKey = null;
            failedKeys.Add(key);
            // Clearing the wanted key makes it match the null that ResolveLobbyKey now returns, so
            // RefreshLobbyMusic sees no change.
            if (_lobbyWantedKey == key)
            {
                _lobbyWantedKey = null;
            }
            if (_isLobbyMusic)
            {
                PlayLobbyClip(null, DefaultLobbyClip());
            }
        }

        /// <summary>
        /// 作廢在途的可尋址大廳曲載入。
        /// </summary>
        private void CancelLobbyLoad()
        {
            // When nothing is loading, the sequence stays as it is, and the held clip is never
            // affected.
            if (_lobbyLoadingKey == null)
            {
                return;
            }
            _lobbyLoadSeq++;
            _lobbyLoadingKey = null;
        }

        /// <summary>
        /// 放掉已持有的大廳曲。手上那首正在背景音源上播的話，先關掉音源。
        /// </summary>
        private void ReleaseLobbyHeld()
        {
            if (_lobbyHeldHandle.IsValid())
            {
                // The background source is disabled only when lobby music is active and that
                // source holds the clip being released. The source and its clip are checked
                // directly before disabling.
                if (_isLobbyMusic && _lobbyPlayingKey != null && _lobbyPlayingKey == _lobbyHeldKey
                    && _lobbyHeldHandle.Result != null
                    && _currentAudioSourceBGM != null && _currentAudioSourceBGM.clip == _lobbyHeldHandle.Result)
                {
                    UnmuteAndDisable(_currentAudioSourceBGM);
                    _currentAudioSourceBGM = null;
                }
                Addressables.Release(_lobbyHeldHandle);
            }
            if (_lobbyPlayingKey != null && _lobbyPlayingKey == _lobbyHeldKey)
            {
                _lobbyPlayingKey = null;
            }
            // Resetting to default makes IsValid false, so later checks on the held handle fail
            // until a new clip is loaded.
            _lobbyHeldHandle = default;
            _lobbyHeldKey = null;
        }

        /// <summary>
        /// Picks a list by scene type, then looks up id in it. PlaySceneEnter and PlaySceneExit
        /// play the supplied ClipInfo directly, then still fall through to the lookup using the
        /// list chosen by an earlier call.
        /// </summary>
        private void SetSFX(SceneType sceneType = SceneType.Lobby, SoundStateType stateType = SoundStateType.Play, string id = "", bool loop = false
            , SoundListSO soundListSO = null, ClipInfo clipInfo = null, bool newAudioSource = false)
        {   
            switch (sceneType)
            {
                case SceneType.Lobby:
                    _currentSoundListSFX = _soundListLobbySfx;
                    break;
                case SceneType.Game:
                    _currentSoundListSFX = _soundListGameSfx;
                    break;
                case SceneType.System:
                    _currentSoundListSFX = _soundListSystemSfx;
                    break;
                case SceneType.UserInterface:
                    _currentSoundListSFX = soundListSO;
                    break;
                case SceneType.PlaySceneEnter:
                    SoundMGRPlayOptions enterOptions = SoundMGRPlayOptions.DefaultSfx;
                    enterOptions.ID = clipInfo.ID;
                    enterOptions.Loop = loop;
                    SoundMGR.Inst.PlaySound(clipInfo.Clip, enterOptions);
                    break;
                case SceneType.PlaySceneExit:
                    SoundMGRPlayOptions exitOptions = SoundMGRPlayOptions.DefaultSfx;
                    exitOptions.ID = clipInfo.ID;
                    exitOptions.Loop = loop;
                    SoundMGR.Inst.PlaySound(clipInfo.Clip, exitOptions);
                    break;
                case SceneType.Login:
                    break;
                case SceneType.Gacha:
                    break;
            }
            
            if (!_currentSoundListSFX.IsNull())
            {
                ClipInfo entry = _currentSoundListSFX.ReadData(id);
                if (!entry.IsNull())
                {
                    // A one-shot on a new audio source goes through PlayOneShotSfx on the Sfx
                    // track and skips the options path.
                    if (newAudioSource && stateType == SoundStateType.PlayOneShot)
                    {
                        SoundMGR.Inst.PlayOneShotSfx(entry.Clip, SoundMGR.SoundManagerTracks.Sfx);
                    }
                    else
                    {
                        SoundMGRPlayOptions options = SoundMGRPlayOptions.DefaultSfx;
                        options.ID = entry.ID;
                        options.Loop = loop;
                        // Only these two ids request a new audio source through the options,
                        // regardless of the newAudioSource argument.
                        options.NewAudioSource = (id == "line_up") || (id == "line_up02");

                        // Each state first calls PlaySound and then passes the returned source to
                        // the matching SoundMGR call. Settings states such as Effect match no case
                        // here and are handled by OnEventTrigger's second switch.
                        switch (stateType)
                        {
                            case SoundStateType.Play:
                                AudioSource sp = SoundMGR.Inst.PlaySound(entry.Clip, options);
                                SoundMGR.Inst.DisableSound(sp);
                                break;
                            case SoundStateType.PlayOneShot:
                                SoundMGR.Inst.PlaySound(entry.Clip, options);
                                break;
                            case SoundStateType.StopDelay:
                                AudioSource s = SoundMGR.Inst.PlaySound(entry.Clip, options);
                                SoundMGR.Inst.StopSound(s);
                                break;
                            case SoundStateType.Pause:
                                AudioSource p = SoundMGR.Inst.PlaySound(entry.Clip, options);
                                SoundMGR.Inst.PauseSound(p);
                                break;
                            case SoundStateType.Resume:
                                AudioSource r = SoundMGR.Inst.PlaySound(entry.Clip, options);
                                SoundMGR.Inst.ResumeSound(r);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same flow as SetSFX, but with UI lists, DefaultUI options and the UI track.
        /// </summary>
        private void SetUI(SceneType sceneType, SoundStateType stateType, string id, bool loop, bool newAudioSource = false)
        {
            switch (sceneType)
            {
                case SceneType.System:
                    {
                        // These six ids come from the default system UI list loaded by
                        // InitializeAddressable. All other system ids come from the system UI
                        // list.
                        if (id == "ButtonClick" || id == "Cancel" || id == "SwithClick" || id == "ErrorPopup" ||
                            id == "ClickBoard" || id == "Confirm")
                        {
                            _currentSoundListUI = _defualListSystemUI;
                        }
                        else
                        {
                            _currentSoundListUI = _soundListSystemUI;
                        }
                    }
                    break;
                case SceneType.Lobby:
                    _currentSoundListUI = _soundListLobbyUI;
                    break;
                case SceneType.Game:
                    _currentSoundListUI = _soundListGameUI;
                    break;
            }
            
            if (!_currentSoundListUI.IsNull())
            {
                ClipInfo entry = _currentSoundListUI.ReadData(id);
                if (!entry.IsNull())
                {
                    // A one-shot on a new audio source goes through PlayOneShotSfx on the UI
                    // track.
                    if (newAudioSource && stateType == SoundStateType.PlayOneShot)
                    {
                        SoundMGR.Inst.PlayOneShotSfx(entry.Clip, SoundMGR.SoundManagerTracks.UI);
                    }
                    else
                    {
                        var options = SoundMGRPlayOptions.DefaultUI;
                        options.ID = entry.ID;
                        options.Loop = loop;

                        switch (stateType)
                        {
                            case SoundStateType.Play:
                                AudioSource sp = SoundMGR.Inst.PlaySound(entry.Clip, options);
                                SoundMGR.Inst.DisableSound(sp);
                                break;
                            case SoundStateType.PlayOneShot:
                                SoundMGR.Inst.PlaySound(entry.Clip, options);
                                break;
                            case SoundStateType.StopDelay:
                                AudioSource s = SoundMGR.Inst.PlaySound(entry.Clip, options);
                                SoundMGR.Inst.StopSound(s);
                                break;
                            case SoundStateType.Pause:
                                AudioSource p = SoundMGR.Inst.PlaySound(entry.Clip, options);
                                SoundMGR.Inst.PauseSound(p);
                                break;
                            case SoundStateType.Resume:
                                AudioSource r = SoundMGR.Inst.PlaySound(entry.Clip, options);
                                SoundMGR.Inst.ResumeSound(r);
                                break;
                        }
                    }
                }
            }
        }

        #region SoundList Addressable
        
        /// <summary>
        /// Only the BGM list raises a launch event once it is ready. A failed load leaves the field
        /// at its previous value, and SetMusic and SetStore return early while it is null.
        /// </summary>
        private void OnSoundListBGMCompleted(AsyncOperationHandle<SoundListSO> handle)
        {
            if (handle.Status == AsyncOperationStatus.Succeeded)
            {
                _soundListBGM = handle.Result;
                LaunchEvent.Trigger(LaunchEventType.LoadBGMFinish);
            }
        }

        /// <summary>
        /// This callback and the ones below store the loaded list only on success and otherwise
        /// leave the field untouched.
        /// </summary>
        private void OnSoundListGameSFXCompleted(AsyncOperationHandle<SoundListSO> handle)
        {
            if (handle.Status == AsyncOperationStatus.Succeeded)
            {
                _soundListGameSfx = handle.Result;
            }
        }

        private void OnSoundListGameUICompleted(AsyncOperationHandle<SoundListSO> handle)
        {
            if (handle.Status == AsyncOperationStatus.Succeeded)
            {
                _soundListGameUI = handle.Result;
            }
        }
        
        private void OnSoundListSystemSFXCompleted(AsyncOperationHandle<SoundListSO> handle)
        {
            if (handle.Status == AsyncOperationStatus.Succeeded)
            {
                _soundListSystemSfx = handle.Result;
            }
        }
        
        private void OnSoundListLobbySFXCompleted(AsyncOperationHandle<SoundListSO> handle)
        {
            if (handle.Status == AsyncOperationStatus.Succeeded)
            {
                _soundListLobbySfx = handle.Result;
            }
        }

        private void OnSoundListLobbyUICompleted(AsyncOperationHandle<SoundListSO> handle)
        {
            if (handle.Status == AsyncOperationStatus.Succeeded)
            {
                _soundListLobbyUI = handle.Result;
            }
        }

        private void OnSoundListSystemUICompleted(AsyncOperationHandle<SoundListSO> handle)
        {
            if (handle.Status == AsyncOperationStatus.Succeeded)
            {
                _soundListSystemUI = handle.Result;
            }
        }

        /// <summary>
        /// Supplies the list SetUI uses for its six common system button ids.
        /// </summary>
        private void OnSoundListDefualtSystemUICompleted(AsyncOperationHandle<SoundListSO> handle)
        {
            if (handle.Status == AsyncOperationStatus.Succeeded)
            {
                _defualListSystemUI = handle.Result;
            }
        }
        
        #endregion
    }
}
