/*
 * Drives the lobby background canvas: a full-body Spine character, a background image chosen per
 * character, and either the score or the rank background animation. Lobby GoTo events show or hide
 * the canvas. Skin events load a SkeletonDataAsset asynchronously through SpineCacheData and hand
 * it to CharacterSkinAnimationActor. Sound events forward effect mute and volume to that same
 * actor. _currentCharacterID and _currentCharacterSkin hold the latest request, so a load callback
 * that arrives after a newer request is dropped. Handlers call _characterSkinAnimationActor
 * without null checks, so they rely on InitializeUI having created it; the character background
 * texture stays pinned in TextureCacheData until it is replaced or the canvas is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Spine.Unity;
using Utility.Event;
using Utility.Extensions;
using Utility.Singleton;

namespace Utility
{
    public class CanvasBackground : BaseUIController, IEventListener<BackgroundEvent>, IEventListener<LobbyEvent>, IEventListener<LobbyCharacterEvent>, IEventListener<SoundEvent>
    {
        private const string ANIM_BACKGROUND = "animation"; // animation 動畫名稱
        /// <summary>
        /// Appended to a numeric skin ID to form the SpineCacheData key: skin 100101 loads
        /// "100101_FullBody".
        /// </summary>
        private const string SUFFIX_FULL_BODY = "_FullBody";
        /// <summary>
        /// Anchored Y used for any character ID that has no entry in CharacterPositions.
        /// </summary>
        private const float DEFAULT_CHARACTER_Y_POSITION = 370f;
        /// <summary>
        /// Applied uniformly on all three axes by GetCharacterScale, whatever the character.
        /// </summary>
        private const float DEFAULT_CHARACTER_SCALE = 0.98f;
        /// <summary>
        /// The format is filled with characterID % CHARACTER_BG_ID_MODULO, zero-padded to three
        /// digits. For example, character 100013 gives 13 and the key "home_bg_013".
        /// </summary>
        private const string CHARACTER_BG_KEY_FORMAT = "home_bg_{0:D3}";
        private const int CHARACTER_BG_ID_MODULO = 1000;
        /// <summary>
        /// BackgroundID that selects the rank background in ChangeBackground. Every other ID
        /// selects the score background.
        /// </summary>
        private const int BACKGROUND_ID_RANK = 1;

        [FormerlySerializedAs("character")]
        [SerializeField]
        private Character _character;
        /// <summary>
        /// PlayBackgroundTop indexes this list directly by background ID, so the rank background
        /// (ID 1) uses element 1. IDs outside the list are ignored.
        /// </summary>
        [FormerlySerializedAs("skeletonDataAsset_top")]
        [SerializeField]
        private List<SkeletonDataAsset> _skeletonDataAssetsTop;

        // 延後初始化物件
        private GameObject _spineCharacter;
        /// <summary>
        /// Created or fetched in InitializeUI on the spineCharacter object. It plays skin
        /// animations and effect sounds and receives the mute and volume settings.
        /// </summary>
        private CharacterSkinAnimationActor _characterSkinAnimationActor;
        /// <summary>
        /// Set to alpha 0 in InitializeData and raised to 1 only when a skin load completes, so the
        /// character stays invisible until its first skin arrives.
        /// </summary>
        private CanvasGroup _characterCanvasGroup;
        /// <summary>
        /// The latest requested character and skin; the skin is kept as a string. Async load
        /// callbacks compare against both and return early when a newer request has replaced them.
        /// </summary>
        private int _currentCharacterID;
        private string _currentCharacterSkin;

        // 元件獲取物件
        private SkeletonGraphic _spineBackgroundTop;
        private Image _imgBgCharacter;
        /// <summary>
        /// The sprite the image had at InitializeUI; ApplyCharacterBackground falls back to it when
        /// the texture load yields null.
        /// </summary>
        private Sprite _defaultBgCharacter;
        private GameObject _imgBgRankBand;
        /// <summary>
        /// The TextureCacheData key currently pinned for the character background. It is null until
        /// ApplyCharacterBackground first runs, and OnDestroy unpins it.
        /// </summary>
        private string _pinnedBgKey;

        // Spine物件
        public LobbyBackgroundScoreActor _scoreBG;
        public LobbyBackgroundRankActor _rankBG;
        /// <summary>
        /// Anchored positions by character ID; IDs not listed fall back to Y = 370. Entries of
        /// (0,0,0) put those characters at the anchor origin rather than at the default height.
        /// </summary>
        private static readonly Dictionary<int, Vector3> CharacterPositions = new Dictionary<int, Vector3>
        {
            { 100001, new Vector3(0f, 392f, 0f) },
            { 100002, new Vector3(0f, 323f, 0f) },
            { 100003, new Vector3(0f, 350f, 0f) },
            { 100004, new Vector3(0f, 280f, 0f) },
            { 100005, new Vector3(0f, 0f, 0f) },
            { 100006, new Vector3(0f, 0f, 0f) },
            { 100007, new Vector3(0f, 327f, 0f) },
            { 100008, new Vector3(0f, 0f, 0f) },
            { 100009, new Vector3(0f, 332f, 0f) },
            { 100010, new Vector3(0f, 0f, 0f) },
            { 100011, new Vector3(0f, 0f, 0f) },
            { 100012, new Vector3(0f, 0f, 0f) },
            { 100013, new Vector3(0f, 290f, 0f) },
            { 100014, new Vector3(0f, 0f, 0f) },
            { 100015, new Vector3(0f, 0f, 0f) },
            { 100016, new Vector3(0f, 0f, 0f) }
        };

        #region 事件聆聽
        public void OnEventTrigger(LobbyEvent events)
        {
            // Only GoTo matters here: the Lobby target shows the canvas and any other target hides
            // it, which also resets the character.
            if (events.Type == LobbyEventType.GoTo)
            {
                if (events.LobbyTarget == LobbyTarget.Lobby)
                {
                    ShowCanvas();
                }
                else
                {
                    HideCanvas();
                }
            }
        }

        public void OnEventTrigger(LobbyCharacterEvent events)
        {
            // Reloads only when the list change concerns the character on screen. The skin comes
            // from the equipped skin in CacheData, with the event's skin as the fallback.
            if (events.Type == LobbyCharacterEventType.ReloadCharacterList && _currentCharacterID == events.CharacterID)
            {
                LoadCharacterSkin(GetEquippedSkinID(events.CharacterID, events.CharacterSkin), events.CharacterID);
            }
            // 時裝頁：顯示其角色，點選的皮膚換上預覽並播動作，離開時換回裝備中的皮膚
            else if (events.Type == LobbyCharacterEventType.SetCharacterSkin)
            {
                // The event carries the skin as a number; SetCharacterSkin takes the string form
                // and parses it back before loading.
                SetCharacterSkin(events.CharacterID, events.CharacterSkin.ToString());
            }
            else if (events.Type == LobbyCharacterEventType.TrialSkin)
            {
                // A trial keeps the current character and swaps only the skin, so the position and
                // scale set by SetCharacterSkin stay as they are.
                LoadCharacterSkin(events.CharacterSkin, _currentCharacterID);
            }
            else if (events.Type == LobbyCharacterEventType.PlaySkinPreviewAction)
            {
                _characterSkinAnimationActor.PlayAction(events.PerSkinAnimations, events.PerSkinLoopAnimations);
            }
            else if (events.Type == LobbyCharacterEventType.SkinMoveDefual || events.Type == LobbyCharacterEventType.BackCharacterInfo)
            {
                // Restores the equipped skin. The stored string skin is parsed as the fallback,
                // and 0 is used if it is not numeric.
                LoadCharacterSkin(GetEquippedSkinID(_currentCharacterID, int.TryParse(_currentCharacterSkin, out int skin) ? skin : 0), _currentCharacterID);
            }
        }

        public void OnEventTrigger(BackgroundEvent events)
        {
            switch (events.Type)
            {
                case BackgroundEventType.ChangeBackground:
                    // Rank path: stop the score actor, start the rank actor and load the top Spine
                    // layer for index 1. The other path leaves the top layer as it was.
                    if (events.BackgroundID == BACKGROUND_ID_RANK)
                    {
                        _scoreBG.StopAnimation();
                        _rankBG.PlayAnimation();
                        PlayBackgroundTop(events.BackgroundID);
                    }
                    else
                    {
                        _scoreBG.PlayAnimation();
                        _rankBG.StopAnimation();
                    }

                    // The rank band is hidden on both branches, so no background shows it after a
                    // change.
                    if (_imgBgRankBand != null)
                    {
                        _imgBgRankBand.SetActive(false);
                    }
                    break;
                case BackgroundEventType.SetCharacterSkin:
                    SetCharacterSkin(events.CharacterID, events.CharacterSkin);
                    break;
                case BackgroundEventType.ResetBackground:
                    // Does the same reset as HideCanvas but leaves the canvas visible.
                    ResetCharacter();
                    _characterSkinAnimationActor.Stop();
                    break;
            }
        }

        public void OnEventTrigger(SoundEvent events)
        {
            switch (events.StateType)
            {
                case SoundStateType.EffectState:
                    // EffectState true means effects are on, so it is negated to get the mute
                    // flag.
                    _characterSkinAnimationActor.SetEffectMute(!events.EffectState);
                    break;
                case SoundStateType.EffectVolume:
                    _characterSkinAnimationActor.SetEffectVolume(events.EffectVolume);
                    break;
            }
        }
        #endregion

        #region 功能實現
        /// <summary>
        /// 顯示並重置人物動作
        /// </summary>
        public override void ShowCanvas()
        {
            base.ShowCanvas();

            // With no Character assigned, the method returns before CheckSkin, so the skin actor
            // is not refreshed on show.
            if (_character == null)
            {
                return;
            }

            foreach (CharacterMovement characterMovement in _character.FindModules<CharacterMovement>())
            {
                // DoMovement(null) restarts every movement module each time the canvas is shown.
                characterMovement.DoMovement(null);
            }
            _characterSkinAnimationActor.CheckSkin();
        }

        /// <summary>
        /// 隱藏並重置人物動作
        /// </summary>
        public override void HideCanvas()
        {
            base.HideCanvas();
            // Movement modules are reset and the skin actor stopped, so the next ShowCanvas starts
            // the character from its initial state.
            ResetCharacter();
            _characterSkinAnimationActor.Stop();
        }

        protected override void OnDestroy()
        {
            // Releases the pin so the cached texture can be evicted once this canvas is gone.
            // _pinnedBgKey may still be null if no character background was ever applied.
            Singleton<TextureCacheData>.Inst.SetPinned(_pinnedBgKey, false);
            _pinnedBgKey = null;
            base.OnDestroy();
        }
        #endregion

        #region 虛擬繼承
        protected override void InitializeUI()
        {
            base.InitializeUI();

            // Each Select looks a child up by name, and ?. leaves the field null when the child is
            // missing. PlayBackgroundTop and ApplyCharacterBackground check these fields for null
            // before use.
            _spineBackgroundTop = Utility.Other.Utilities.Select(RootTransformCache, transform, "spineBackgroundTop")?.GetComponent<SkeletonGraphic>();
            _imgBgCharacter = Utility.Other.Utilities.Select(RootTransformCache, transform, "img_bg_Character")?.GetComponent<Image>();
            if (_imgBgCharacter != null)
            {
                _defaultBgCharacter = _imgBgCharacter.sprite;
            }
            _imgBgRankBand = Utility.Other.Utilities.Select(RootTransformCache, transform, "img_bg_RankBand");

            // Unlike the lookups above, spineCharacter is used without a null check, and
            // GetOrAddComponent ensures the canvas group and actor exist on it.
            _spineCharacter = GetCachedGameObject("spineCharacter");
            _characterCanvasGroup = _spineCharacter.GetOrAddComponent<CanvasGroup>();
            _characterSkinAnimationActor = _spineCharacter.GetOrAddComponent<CharacterSkinAnimationActor>();
            // Must run before any event handler that calls the actor.
            _characterSkinAnimationActor.Initialize();
            if (_character != null)
            {
                _character.Initialization();
            }
        }

        protected override void InitializeUIClickEvent()
        {
            // Adds no click handlers beyond those of the base class.
            base.InitializeUIClickEvent();
        }

        protected override void RegisterEvent()
        {
            base.RegisterEvent();

            // Each subscription is matched by an UnSubscribe in UnregisterEvent.
            EventMGR.Subscribe<LobbyEvent>(this);
            EventMGR.Subscribe<BackgroundEvent>(this);
            EventMGR.Subscribe<LobbyCharacterEvent>(this);
            EventMGR.Subscribe<SoundEvent>(this);
        }

        protected override void UnregisterEvent()
        {
            base.UnregisterEvent();

            EventMGR.UnSubscribe<LobbyEvent>(this);
            EventMGR.UnSubscribe<BackgroundEvent>(this);
            EventMGR.UnSubscribe<LobbyCharacterEvent>(this);
            EventMGR.UnSubscribe<SoundEvent>(this);
        }

        protected override void InitializeData()
        {
            base.InitializeData();
            if (_characterCanvasGroup != null)
            {
                _characterCanvasGroup.alpha = 0f;
            }
        }
        #endregion

        #region 背景動畫
        /// <summary>
        /// 播放動畫: 背景-上層
        /// </summary>
        /// <param name="backgroundID"></param>
        private void PlayBackgroundTop(int backgroundID)
        {
            if (_spineBackgroundTop == null || _skeletonDataAssetsTop == null)
            {
                return;
            }
            // An out-of-range background ID returns silently, leaving the current top animation
            // playing.
            if (backgroundID < 0 || backgroundID >= _skeletonDataAssetsTop.Count)
            {
                return;
            }

            _spineBackgroundTop.skeletonDataAsset = _skeletonDataAssetsTop[backgroundID];
            // Initialize(true) rebuilds the skeleton from the newly assigned asset; only then is
            // AnimationState valid for the new data. The animation then loops on track 0.
            _spineBackgroundTop.Initialize(true);
            _spineBackgroundTop.AnimationState.SetAnimation(0, ANIM_BACKGROUND, true);
        }
        #endregion

        #region 角色動畫
        /// <summary>
        /// 設置角色花紋
        /// </summary>
        /// <param name="characterSkin"></param>
        private void SetCharacterSkin(int characterID, string characterSkin)
        {
            // The request is recorded before the background and the async load start, so callbacks
            // from earlier requests can detect that they have been superseded.
            _currentCharacterID = characterID;
            _currentCharacterSkin = characterSkin;
            ApplyCharacterBackground(characterID);

            // A non-numeric skin still updates the background and the recorded state, but no Spine
            // asset is loaded, so the previous character stays on screen.
            if (!int.TryParse(characterSkin, out int skinID))
            {
                return;
            }

            Singleton<SpineCacheData>.Inst.LoadData($"{skinID}{SUFFIX_FULL_BODY}", (SkeletonDataAsset info) =>
            {
                if (_spineCharacter == null || _characterSkinAnimationActor == null)
                {
                    return;
                }
                // A callback whose character or skin no longer matches the latest request is
                // discarded, even if its asset loaded successfully.
                if (_currentCharacterID != characterID || _currentCharacterSkin != characterSkin)
                {
                    return;
                }

                _spineCharacter.SetActive(true);
                _characterCanvasGroup.alpha = 1f;
                _characterSkinAnimationActor.SetCharacterSkin(characterID, characterSkin, info, true, true);

                // 設定角色位置與縮放
                var rectTransform = _characterSkinAnimationActor.GetComponent<RectTransform>();
                // Position and scale are set only on this path. LoadCharacterSkin keeps whatever
                // transform was last applied here.
                if (rectTransform != null)
                {
                    rectTransform.anchoredPosition = GetCharacterPosition(characterID);
                    rectTransform.localScale = GetCharacterScale(characterID);
                }
            }, true);
        }

        /// <summary>
        /// 取得角色裝備中皮膚 ID，查無則回傳預設值
        /// </summary>
        private static int GetEquippedSkinID(int characterID, int fallbackSkinID)
        {
            // Any missing link in CacheData, CharacterListInfo or Characters returns the fallback
            // instead of throwing.
            var characters = Singleton<CacheData>.Inst?.CharacterListInfo?.Characters;
            if (characters == null)
            {
                return fallbackSkinID;
            }
            for (int i = 0; i < characters.Count; i++)
            {
                // The first entry with a matching ID wins; null entries are skipped.
                if (characters[i] != null && characters[i].CharacterID == characterID)
                {
                    return characters[i].SkinID;
                }
            }
            return fallbackSkinID;
        }

        /// <summary>
        /// 設定角色外觀
        /// </summary>
        private void LoadCharacterSkin(int characterSkin, int characterID)
        {
            // Only the skin is recorded here, not the character ID. The callback therefore runs
            // only if characterID still equals _currentCharacterID when the asset arrives.
            string skin = characterSkin.ToString();
            _currentCharacterSkin = skin;
            Singleton<SpineCacheData>.Inst.LoadData($"{characterSkin}{SUFFIX_FULL_BODY}", (SkeletonDataAsset info) =>
            {
                if (_characterCanvasGroup == null || _spineCharacter == null || _characterSkinAnimationActor == null)
                {
                    return;
                }
                if (_currentCharacterID != characterID || _currentCharacterSkin != skin)
                {
                    return;
                }

                _characterCanvasGroup.alpha = 1f;
                _spineCharacter.SetActive(true);
                _characterSkinAnimationActor.SetCharacterSkin(characterID, skin, info, true, true);
            }, true);
        }
        #endregion

        #region 角色背景
        private void ApplyCharacterBackground(int characterID)
        {
            if (_imgBgCharacter == null)
            {
                return;
            }

            string key = string.Format(CHARACTER_BG_KEY_FORMAT, characterID % CHARACTER_BG_ID_MODULO);
            // The pin moves only when the key changes: the old key is unpinned before the new one
            // is pinned. On the first call the old key passed in is null.
            if (_pinnedBgKey != key)
            {
                Singleton<TextureCacheData>.Inst.SetPinned(_pinnedBgKey, false);
                Singleton<TextureCacheData>.Inst.SetPinned(key, true);
                _pinnedBgKey = key;
            }
            Singleton<TextureCacheData>.Inst.LoadData(key, (Sprite sprite) =>
            {
                // The check is on character ID only, so a skin change for the same character keeps
                // this image.
                if (_imgBgCharacter == null || _currentCharacterID != characterID)
                {
                    return;
                }

                // A null sprite shows the default image rather than leaving the previous
                // character's background in place.
                _imgBgCharacter.sprite = sprite != null ? sprite : _defaultBgCharacter;
            }, false);
        }
        #endregion

        #region 共用方法

        /// <summary>
        /// 重設角色
        /// </summary>
        private void ResetCharacter()
        {
            if (_character == null)
            {
                return;
            }

            List<CharacterMovement> characterMovements = _character.FindModules<CharacterMovement>();
            foreach (CharacterMovement characterMovement in characterMovements)
            {
                // ResetModule returns each movement module to its initial state; ShowCanvas later
                // restarts them with DoMovement.
                characterMovement.ResetModule();
            }
        }

        private Vector3 GetCharacterPosition(int characterID)
        {
            // Lookup by exact ID: 100004 gives (0, 280, 0), while an unlisted 100020 gives (0,
            // 370, 0).
            if (!CharacterPositions.TryGetValue(characterID, out Vector3 position))
            {
                return new Vector3(0f, DEFAULT_CHARACTER_Y_POSITION, 0f);
            }

            return position;
        }

        private Vector3 GetCharacterScale(int characterID)
        {
            // characterID is not read; every character gets 0.98 on all axes.
            return new Vector3(DEFAULT_CHARACTER_SCALE, DEFAULT_CHARACTER_SCALE, DEFAULT_CHARACTER_SCALE);
        }
        #endregion
    }
}
