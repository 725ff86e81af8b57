/*
 * Drives a skill-upgrade presentation on a SkillUpgradeV24View. Present turns a Result into an
 * UpgradeResult. It offers that result to a running session for the same character and skill, or
 * else starts a new session through Begin. CaptureCard separately clones a rarity-specific card
 * prefab, copies sprites from a grid cell into it, and renders it into an offscreen RenderTexture.
 * That texture becomes the view's icon whenever its character and skill match the session. The
 * view's Settled event closes the visuals, after a short hold in Rapid mode, and _holdVersion lets
 * later calls cancel a pending hold. Character level-ups are deferred until the presentation
 * closes, then handed to BaseCreate.
 */
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Cysharp.Threading.Tasks;
using ESP.SkillUpgradeV24;
using UnityEngine;
using UnityEngine.UI;
using Utility;
using Utility.Localization;
using Utility.Singleton;
using SkillRarity = ESP.SkillUpgradeV24.SkillRarity;

public sealed partial class StudentSkillUpgradeFx
{
    /// <summary>
    /// Input to Present: the upgraded skill's ids, levels and rarity, the character's level and
    /// experience before and after, effect texts, and an optional Source rect that is passed to the
    /// view's SetSourceFrom when not null.
    /// </summary>
    public sealed class Result
    {
        public int CharacterID;
        public int SkillID;
        public string SkillName;
        /// <summary>
        /// ToRarity matches "SSR" or "SR" exactly; any other value, null included, becomes R.
        /// </summary>
        public string Rarity;
        public int FromLevel;
        public int ToLevel;
        public int MaxSkillLevel;
        public int BeforeCharacterLevel;
        public int BeforeCharacterExp;
        public int AfterCharacterLevel;
        public int AfterCharacterExp;
        public string EffectLabel;
        public string EffectBefore;
        public string EffectAfter;
        public string EffectDelta;
        public string DescriptionRichText;
        public RectTransform Source;
    }

    /// <summary>
    /// Rich-text color wrapped around each number that HighlightChangedNumbers finds changed.
    /// </summary>
    public const string CHANGED_VALUE_COLOR = "#6BFF8C";

    /// <summary>
    /// Seconds a Rapid-mode result stays visible after Settled before visuals are cancelled; the
    /// delay is unscaled, so a paused time scale does not stretch it.
    /// </summary>
    private const float RAPID_HOLD_SEC = 0.8f;
    /// <summary>
    /// Width and height in pixels of the transparent icon used when no card texture is available.
    /// </summary>
    private const int CLEAR_ICON_SIZE = 1;
    /// <summary>
    /// Applied once, in the constructor, to the sizeDelta of every dim graphic and of the main
    /// graphic.
    /// </summary>
    private const float DIM_COVER_SCALE = 3f;
    /// <summary>
    /// Added to the time of the last experience pulse to get experienceHideAt for a character
    /// already at max level.
    /// </summary>
    private const float EXPERIENCE_HIDE_DELAY_SEC = 1.05f;

    /// <summary>
    /// Side length in pixels of the square card RenderTexture.
    /// </summary>
    private const int CARD_TEXTURE_SIZE = 512;
    /// <summary>
    /// FX_CARD_HEIGHT times FX_CARD_SCALE, 475.2, is the height the captured card frame is scaled
    /// to in ApplyCardToView.
    /// </summary>
    private const float FX_CARD_HEIGHT = 396f;
    private const float FX_CARD_SCALE = 1.2f;
    private const string CELL_FRAME = "img_Frame";
    /// <summary>
    /// Child paths under a grid cell; RenderCard copies the Image sprites found at the hint, icon
    /// and background paths into the card.
    /// </summary>
    private const string CELL_HINT = "img_SkillMask/img_Hint";
    private const string CELL_BK = "img_SkillMask/img_SkillBk";
    private const string CELL_ICON = "img_SkillIcon";
    private const float CAPTURE_CAMERA_DISTANCE = 100f;
    private const float CAPTURE_CAMERA_DEPTH = -100f;
    /// <summary>
    /// Frames the capture root stays alive after its manual render before ReleaseCaptureNextFrame
    /// destroys it.
    /// </summary>
    private const int CAPTURE_HOLD_FRAMES = 2;
    private const string CAPTURE_ROOT_NAME = "SkillUpgradeFxCardCapture";
    private const string CAPTURE_CAMERA_NAME = "CaptureCamera";
    /// <summary>
    /// Filled with the incremented _requestSeq, so successive requests read skill-up-1, skill-up-2
    /// and so on.
    /// </summary>
    private const string REQUEST_ID_FORMAT = "skill-up-{0}";
    /// <summary>
    /// Matches an integer or a decimal with digits on both sides of the point, such as 12 or 3.5; a
    /// minus sign is not part of the match.
    /// </summary>
    private const string NUMBER_PATTERN = @"\d+(?:\.\d+)?";

    /// <summary>
    /// Present, Cancel, OnSelectionChanged and GetTexts return early when this is null.
    /// </summary>
    private readonly SkillUpgradeV24View _view;

    /// <summary>
    /// Incremented once for each Present call that gets past its null checks, even if the result is
    /// then refused.
    /// </summary>
    private int _requestSeq;
    /// <summary>
    /// Character and skill of the session last started by Begin; Present reuses a running session
    /// only when both match.
    /// </summary>
    private int _skillID;
    private int _characterID;
    /// <summary>
    /// Token for delayed closes: HoldThenClose captures a value and gives up if Cancel, Begin,
    /// OnAccepted or another Settled has incremented it since.
    /// </summary>
    private int _holdVersion;
    /// <summary>
    /// Set when an accepted result raised the character level; FlushCharacterLevelUp clears it and
    /// triggers the level-up flow once per close.
    /// </summary>
    private bool _hasPendingCharacterLevelUp;
    /// <summary>
    /// Identity and rarity of the card last given to CaptureCard; IsCard compares against the two
    /// ids.
    /// </summary>
    private int _cardCharacterID;
    private int _cardSkillID;
    private string _cardRarity;
    private GameObject _cardPrefabR;
    private GameObject _cardPrefabSR;
    private GameObject _cardPrefabSSR;
    /// <summary>
    /// Whether the last RenderCard call succeeded.
    /// </summary>
    private bool _hasCard;
    /// <summary>
    /// Kept so Begin can render the card again from the same cell if the texture's contents were
    /// lost.
    /// </summary>
    private RectTransform _cardCell;
    /// <summary>
    /// One offscreen target reused by every capture; created lazily and freed only in Dispose.
    /// </summary>
    private RenderTexture _cardTexture;
    /// <summary>
    /// The live capture rig, destroyed by ReleaseCapture, either a few frames after rendering or
    /// before the next capture.
    /// </summary>
    private GameObject _captureRoot;
    /// <summary>
    /// Measurements written by CreateCaptureRoot for the last capture; ApplyCardToView scales them
    /// so the frame reaches the target height.
    /// </summary>
    private float _cardViewSize;
    private float _cardFrameHeight;
    private Vector2 _cardVisibleSize;

    /// <summary>
    /// One transparent texture shared by all instances, built on first use.
    /// </summary>
    private static Texture2D _clearIcon;
    private static readonly Rect FRAME_VISIBLE_UV = Rect.MinMaxRect(0.017857144f, 0.0067114094f, 0.9910714f, 0.8624161f);

    /// <summary>
    /// Covers the full 0 to 1 texture range and is used for both the icon UV and the icon clip.
    /// </summary>
    private static readonly Vector4 FULL_UV = new Vector4(0f, 0f, 1f, 1f);
    private static readonly Vector2 CENTER = new Vector2(.5f, .5f);
    private static readonly Vector3 CAPTURE_POSITION = new Vector3(0f, -20000f, 0f);
    /// <summary>
    /// Reusable corner buffer, so GetRectIn allocates nothing per call.
    /// </summary>
    private static readonly Vector3[] _corners = new Vector3[4];

    /// <summary>
    /// Instantiates the prefab under parent and wraps its SkillUpgradeV24View. Returns null when
    /// either argument is null or the prefab has no view; in the second case the new instance is
    /// destroyed.
    /// </summary>
    public static StudentSkillUpgradeFx Create(GameObject prefab, RectTransform parent, int siblingIndex,
                                               GameObject cardPrefabR, GameObject cardPrefabSR, GameObject cardPrefabSSR)
    {
        if (prefab == null || parent == null)
        {
            return null;
        }

        GameObject go = UnityEngine.Object.Instantiate(prefab, parent, false);
        // After instantiation childCount is at least 1, so the clamp stays in range; siblingIndex
        // 10 with 4 children becomes 3, the last slot.
        go.transform.SetSiblingIndex(Mathf.Clamp(siblingIndex, 0, parent.childCount - 1));
        SkillUpgradeV24View view = go.GetComponent<SkillUpgradeV24View>();
        if (view == null)
        {
            UnityEngine.Object.Destroy(go);
            return null;
        }

        return new StudentSkillUpgradeFx(view, cardPrefabR, cardPrefabSR, cardPrefabSSR);
    }

    /// <summary>
    /// Affects only later RenderCard calls; a texture already captured keeps its contents.
    /// </summary>
    public void SetCardPrefabs(GameObject cardPrefabR, GameObject cardPrefabSR, GameObject cardPrefabSSR)
    {
        _cardPrefabR = cardPrefabR;
        _cardPrefabSR = cardPrefabSR;
        _cardPrefabSSR = cardPrefabSSR;
    }

    private StudentSkillUpgradeFx(SkillUpgradeV24View view, GameObject cardPrefabR, GameObject cardPrefabSR, GameObject cardPrefabSSR)
    {
        _view = view;
        _cardPrefabR = cardPrefabR;
        _cardPrefabSR = cardPrefabSR;
        _cardPrefabSSR = cardPrefabSSR;
        // Subscribed once per instance; OnSettled chooses between closing at once and the
        // Rapid-mode hold.
        _view.Settled += OnSettled;
        // Runs only here, because sizeDelta is multiplied in place and a second call would enlarge
        // the graphics again.
        ExpandDimToScreen();
    }

    /// <summary>
    /// 把遮罩背景图和主面板卡片图形放大 3 倍（只动 RectTransform，纹理/逻辑坐标不变）。
    /// </summary>
    private void ExpandDimToScreen()
    {
        // Inactive children are included, so dims hidden at this moment are enlarged too.
        UpgradeDimGraphic[] dims = _view.GetComponentsInChildren<UpgradeDimGraphic>(true);
        for (int i = 0; i < dims.Length; i++)
        {
            RectTransform rect = dims[i].rectTransform;
            rect.sizeDelta *= DIM_COVER_SCALE;
        }

        if (_view.main != null && _view.main.graphic != null)
        {
            _view.main.graphic.rectTransform.sizeDelta *= DIM_COVER_SCALE;
        }
    }

    /// <summary>
    /// Returns true when the view accepts the result. A running, non-Idle session for the same
    /// character and skill gets the result first; if it refuses or none matches, Begin starts a new
    /// session and the result is presented there, with visuals cancelled if it is refused again.
    /// </summary>
    public bool Present(Result result)
    {
        if (_view == null || result == null)
        {
            return false;
        }

        // Built once, so both paths present the same request id.
        UpgradeResult upgrade = BuildUpgradeResult(result);
        if (_view.Ready && _view.Mode != SkillUpgradeV24View.PresentationMode.Idle &&
            _skillID == result.SkillID && _characterID == result.CharacterID)
        {
            if (_view.TryPresent(upgrade, out string reason))
            {
                // When the character was already at max level before this result, the experience
                // bar is set to hide shortly after its last pulse.
                if (IsMaxLevel(result.CharacterID, result.BeforeCharacterLevel))
                {
                    ScheduleExperienceHide();
                }
                OnAccepted(result);
                return true;
            }
        }

        // The reuse path's refusal reason is dropped and a fresh session is tried instead.
        if (!Begin(result))
        {
            return false;
        }

        if (!_view.TryPresent(upgrade, out string error))
        {
            Debug.LogWarning($"[StudentSkillUpgradeFx] TryPresent rejected: {error}");
            _view.CancelVisuals();
            return false;
        }

        OnAccepted(result);
        return true;
    }

    /// <summary>
    /// Invalidates any pending Rapid hold, clears visuals when the view is ready, and releases a
    /// deferred character level-up.
    /// </summary>
    public void Cancel()
    {
        if (_view == null)
        {
            return;
        }

        _holdVersion++;
        if (_view.Ready)
        {
            _view.CancelVisuals();
        }

        FlushCharacterLevelUp();
    }

    /// <summary>
    /// Reselecting the same character and skill keeps the running presentation; any other selection
    /// cancels it.
    /// </summary>
    public void OnSelectionChanged(int characterID, int skillID)
    {
        if (_view == null || (skillID == _skillID && characterID == _characterID))
        {
            return;
        }

        Cancel();
    }

    /// <summary>
    /// Stores the card's identity and cell and renders it at once. The result reaches the view only
    /// if the running session is for the same character and skill. Returns whether rendering
    /// succeeded.
    /// </summary>
    public bool CaptureCard(int characterID, int skillID, string rarity, RectTransform cell)
    {
        _cardCharacterID = characterID;
        _cardSkillID = skillID;
        _cardRarity = rarity;
        _cardCell = cell;
        _hasCard = RenderCard();
        ApplyCardToView();
        return _hasCard;
    }

    public void Dispose()
    {
        // Runs before the texture is freed, so the capture camera's targetTexture is detached
        // first.
        ReleaseCapture();
        if (_cardTexture == null)
        {
            return;
        }

        _cardTexture.Release();
        UnityEngine.Object.Destroy(_cardTexture);
        _cardTexture = null;
    }

    public Text[] GetTexts()
    {
        // Inactive Text components are included; an empty array is returned when there is no view.
        return _view == null
            ? Array.Empty<Text>()
            : _view.GetComponentsInChildren<Text>(true);
    }

    /// <summary>
    /// Builds an UpgradeSession from the Result and starts it on the view. Returns false when the
    /// level table cannot cover BeforeCharacterLevel through max, or when the view's Begin throws
    /// ArgumentException.
    /// </summary>
    private bool Begin(Result result)
    {
        ExperienceLevel[] experienceLevels = BuildExperienceLevels(result.CharacterID, result.BeforeCharacterLevel, out bool isMaxBefore);
        if (experienceLevels == null)
        {
            return false;
        }

        // skillLevel is at least 1 and maxSkillLevel never below FromLevel; FromLevel 5 with
        // MaxSkillLevel 3 gives level 5 of 5. Experience starts at 0 for a maxed character,
        // otherwise at the earlier experience clamped to zero or more.
        UpgradeSession session = new UpgradeSession
        {
            skillId = result.SkillID.ToString(CultureInfo.InvariantCulture),
            skillName = result.SkillName ?? string.Empty,
            skillLevel = Mathf.Max(1, result.FromLevel),
            maxSkillLevel = Mathf.Max(result.FromLevel, result.MaxSkillLevel),
            rarity = ToRarity(result.Rarity),
            characterName = GetCharacterName(result.CharacterID),
            characterXp = isMaxBefore ? 0 : Mathf.Max(0, result.BeforeCharacterExp),
            experienceLevels = experienceLevels,
        };

        // The stored card is used only if it was captured for this character and skill; a texture
        // whose contents were released is rendered again from the saved cell.
        bool hasCard = IsCard(result.CharacterID, result.SkillID) && _hasCard;
        if (hasCard && !_cardTexture.IsCreated())
        {
            _hasCard = RenderCard();
            hasCard = _hasCard;
        }

        // Without a card, the shared 1×1 transparent texture is passed, so the session icon is not
        // null.
        session.icon = hasCard ? _cardTexture : GetClearIcon();
        session.iconUv = FULL_UV;
        session.iconClip = FULL_UV;

        // Invalidates any pending Rapid hold from the previous session before the new one starts.
        _holdVersion++;
        try
        {
            _view.showExperience = !isMaxBefore;
            // Infinity keeps the bar shown until ScheduleExperienceHide sets a time.
            _view.experienceHideAt = float.PositiveInfinity;
            _view.Begin(session);
        }
        catch (ArgumentException exception)
        {
            // Only ArgumentException is caught; anything else thrown by the view's Begin
            // propagates to Present's caller.
            Debug.LogWarning($"[StudentSkillUpgradeFx] Begin rejected: {exception.Message}");
            return false;
        }

        if (result.Source != null)
        {
            _view.SetSourceFrom(result.Source);
        }

        // Recorded only after the view accepted the session, so a failed Begin leaves the previous
        // pair in place.
        _skillID = result.SkillID;
        _characterID = result.CharacterID;
        // Applies card sizing now that _characterID and _skillID match the new session.
        ApplyCardToView();
        return true;
    }

    /// <summary>
    /// With no pulses the bar is hidden at once; otherwise it hides EXPERIENCE_HIDE_DELAY_SEC after
    /// the last pulse in the list, so a last pulse at 2.0 gives 3.05.
    /// </summary>
    private void ScheduleExperienceHide()
    {
        System.Collections.Generic.List<ExperienceTimeline.LevelPulse> pulses = _view.experienceBar != null
            ? _view.experienceBar.state.pulses
            : null;
        if (pulses == null || pulses.Count == 0)
        {
            _view.showExperience = false;
            return;
        }

        _view.experienceHideAt = pulses[pulses.Count - 1].time + EXPERIENCE_HIDE_DELAY_SEC;
    }

    /// <summary>
    /// Bumps _holdVersion so a Rapid hold started for an earlier result cannot close this one, and
    /// records a level-up to release when the presentation closes.
    /// </summary>
    private void OnAccepted(Result result)
    {
        _holdVersion++;
        if (result.AfterCharacterLevel > result.BeforeCharacterLevel)
        {
            _hasPendingCharacterLevelUp = true;
        }
    }

    /// <summary>
    /// Rapid mode keeps the result on screen for RAPID_HOLD_SEC before closing; every other mode
    /// closes immediately.
    /// </summary>
    private void OnSettled()
    {
        if (_view.Mode == SkillUpgradeV24View.PresentationMode.Rapid)
        {
            HoldThenClose(++_holdVersion).Forget();
            return;
        }

        _view.CancelVisuals();
        FlushCharacterLevelUp();
    }

    /// <summary>
    /// After the unscaled delay, the close happens only if _holdVersion is unchanged; a hold
    /// started at version 7 is dropped once a new result has moved it to 8.
    /// </summary>
    private async UniTaskVoid HoldThenClose(int version)
    {
        await UniTask.Delay(TimeSpan.FromSeconds(RAPID_HOLD_SEC), ignoreTimeScale: true);
        if (_view == null || version != _holdVersion)
        {
            return;
        }

        _view.CancelVisuals();
        FlushCharacterLevelUp();
    }

    /// <summary>
    /// The flag is cleared before calling out, so a nested close cannot trigger the level-up twice;
    /// the callback passed to CloneCharacterLevelUp raises the level-up animation check.
    /// </summary>
    private void FlushCharacterLevelUp()
    {
        if (!_hasPendingCharacterLevelUp)
        {
            return;
        }

        _hasPendingCharacterLevelUp = false;
        Singleton<BaseCreate>.Inst.CloneCharacterLevelUp(() =>
        {
            CharacterLevelUpEvent.Trigger(CharacterLevelUpEventType.CheckCharacterLevelUpAnimation);
        });
    }

    /// <summary>
    /// Null texts become empty strings, and the description is wrapped through the view's rapid
    /// description Text.
    /// </summary>
    private UpgradeResult BuildUpgradeResult(Result result)
    {
        return new UpgradeResult
        {
            requestId = string.Format(CultureInfo.InvariantCulture, REQUEST_ID_FORMAT, ++_requestSeq),
            skillId = result.SkillID.ToString(CultureInfo.InvariantCulture),
            fromLevel = result.FromLevel,
            toLevel = result.ToLevel,
            experienceGain = GetExperienceGain(result),
            effectLabel = result.EffectLabel ?? string.Empty,
            effectBefore = result.EffectBefore ?? string.Empty,
            effectAfter = result.EffectAfter ?? string.Empty,
            effectDelta = result.EffectDelta ?? string.Empty,
            descriptionRichText = WrapDescription(result.DescriptionRichText)
        };
    }

    /// <summary>
    /// Experience difference plus the requirement of each level crossed: before level 3 with 80
    /// exp, after level 4 with 20 exp, level 3 needing 100, gives 20 - 80 + 100 = 40. Missing or
    /// non-positive level data adds nothing, a negative total becomes 0, and AfterCharacterLevel of
    /// 0 or less yields 0.
    /// </summary>
    private static int GetExperienceGain(Result result)
    {
        if (result.AfterCharacterLevel <= 0)
        {
            return 0;
        }

        int gain = result.AfterCharacterExp - result.BeforeCharacterExp;
        for (int level = result.BeforeCharacterLevel; level < result.AfterCharacterLevel; level++)
        {
            CharacterLevelClass levelData = Singleton<CharacterLevelTable>.Inst
                .FindDataByID(result.CharacterID, level);
            if (levelData != null && levelData.EXP > 0)
            {
                gain += levelData.EXP;
            }
        }

        return Mathf.Max(0, gain);
    }

    /// <summary>
    /// One entry per level from beforeLevel through max, or null when beforeLevel is outside 1 to
    /// max or any level's data is missing. A non-positive EXP reuses the previous requirement,
    /// starting at 1, so EXP values 100, 0, 0 become 100, 100, 100.
    /// </summary>
    private static ExperienceLevel[] BuildExperienceLevels(int characterID, int beforeLevel, out bool isMaxBefore)
    {
        isMaxBefore = false;
        int maxLevel = Singleton<CharacterLevelTable>.Inst.FindMaxLevel(characterID);
        if (beforeLevel <= 0 || maxLevel <= 0 || beforeLevel > maxLevel)
        {
            return null;
        }

        var levels = new System.Collections.Generic.List<ExperienceLevel>(maxLevel - beforeLevel + 1);
        int previousFallback = 1;
        for (int level = beforeLevel; level <= maxLevel; level++)
        {
            CharacterLevelClass data = Singleton<CharacterLevelTable>.Inst.FindDataByID(characterID, level);
            if (data == null)
            {
                return null;
            }

            int requirement = data.EXP > 0 ? data.EXP : previousFallback;
            previousFallback = requirement;
            levels.Add(new ExperienceLevel(level, requirement, Mathf.Max(0, data.HP)));
        }

        // Set only on success; the early returns leave it false.
        isMaxBefore = beforeLevel >= maxLevel;
        return levels.ToArray();
    }

    /// <summary>
    /// Empty for an unknown character; otherwise the name is localized using the name id as a
    /// string key.
    /// </summary>
    private static string GetCharacterName(int characterID)
    {
        CharacterClass character = Singleton<CharacterTable>.Inst.FindDataByID(characterID);
        return character == null
            ? string.Empty
            : MonoSingleton<LocalizationMGR>.Inst.GetLocalizedString(character.CHARACTERS_NAME_ID.ToString());
    }

    private static SkillRarity ToRarity(string rarity)
    {
        return rarity switch
        {
            "SSR" => SkillRarity.SSR,
            "SR" => SkillRarity.SR,
            _ => SkillRarity.R
        };
    }

    /// <summary>
    /// False whenever the table reports no positive max level.
    /// </summary>
    private static bool IsMaxLevel(int characterID, int level)
    {
        int maxLevel = Singleton<CharacterLevelTable>.Inst.FindMaxLevel(characterID);
        return maxLevel > 0 && level >= maxLevel;
    }

    /// <summary>
    /// One clear RGBA32 pixel; Apply with makeNoLongerReadable true uploads it and drops the CPU
    /// copy, so its pixels cannot be changed later.
    /// </summary>
    private static Texture2D GetClearIcon()
    {
        if (_clearIcon != null)
        {
            return _clearIcon;
        }

        var icon = new Texture2D(CLEAR_ICON_SIZE, CLEAR_ICON_SIZE, TextureFormat.RGBA32, false) { name = "SkillUpgradeFxClearIcon" };
        icon.SetPixel(0, 0, Color.clear);
        icon.Apply(false, true);
        _clearIcon = icon;
        return icon;
    }

    /// <summary>
    /// LegacyTextWrap writes the value into the view's rapidDescription Text, and that Text's
    /// resulting text is returned. The main description then takes the same font size. Without a
    /// rapidDescription the input is returned unchanged.
    /// </summary>
    private string WrapDescription(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        Text wrapText = _view.rapidDescription;
        if (wrapText == null)
        {
            return value;
        }

        LegacyTextWrap.SetText(wrapText, value);

        Text mainText = _view.main != null ? _view.main.description : null;
        if (mainText != null)
        {
            mainText.fontSize = wrapText.fontSize;
        }

        return wrapText.text;
    }

    /// <summary>
    /// Numbers are paired by order and compared as text, and each changed one is colored; if the
    /// counts differ nothing is colored. "Deal 10 damage, 2 times" to "Deal 15 damage, 2 times"
    /// colors only 15, and 10 to 10.0 counts as a change.
    /// </summary>
    public static string HighlightChangedNumbers(string before, string after)
    {
        const string RESET = "</color>";
        if (string.IsNullOrEmpty(after))
        {
            return string.Empty;
        }

        if (string.IsNullOrEmpty(before))
        {
            return after;
        }

        MatchCollection source = Regex.Matches(before, NUMBER_PATTERN);
        MatchCollection target = Regex.Matches(after, NUMBER_PATTERN);
        if (source.Count != target.Count)
        {
            return after;
        }

        var builder = new StringBuilder(after.Length + 32);
        int cursor = 0;
        for (int i = 0; i < target.Count; i++)
        {
            Match match = target[i];
            // Copies the plain text between the previous number and this one.
            builder.Append(after, cursor, match.Index - cursor);
            if (match.Value == source[i].Value)
            {
                builder.Append(match.Value);
            }
            else
            {
                builder.Append("<color=").Append(CHANGED_VALUE_COLOR).Append('>')
                      .Append(match.Value).Append(RESET);
            }

            cursor = match.Index + match.Length;
        }

        // Appends whatever follows the last number.
        builder.Append(after, cursor, after.Length - cursor);
        return builder.ToString();
    }

    private bool IsCard(int characterID, int skillID)
    {
        return _cardCharacterID == characterID && _cardSkillID == skillID;
    }

    /// <summary>
    /// Skips unless the view is ready and the captured card belongs to the current session. With a
    /// card, sizes scale so the frame height becomes 475.2; a frame height of 396 gives scale 1.2,
    /// turning a view size of 300 into 360. Without one, the icon size is 318 with the default card
    /// size.
    /// </summary>
    private void ApplyCardToView()
    {
        if (_view == null || !_view.Ready || !IsCard(_characterID, _skillID))
        {
            return;
        }

        bool hasCard = _hasCard && _cardTexture != null;
        float cardScale = hasCard ? (FX_CARD_HEIGHT * FX_CARD_SCALE) / _cardFrameHeight : 1f;
        float size = hasCard ? _cardViewSize * cardScale : 318f;
        Vector2 cardSize = hasCard ? _cardVisibleSize * cardScale : SkillUpgradeGraphic.DefaultCardSize;
        if (_view.main != null && _view.main.graphic != null)
        {
            ApplyCardTo(_view.main.graphic, hasCard, size, cardSize);
        }
        if (_view.rapidCard != null)
        {
            ApplyCardTo(_view.rapidCard, hasCard, size, cardSize);
        }
    }

    /// <summary>有卡面时隐藏外框，图标换成卡面纹理。</summary>
    private void ApplyCardTo(SkillUpgradeGraphic graphic, bool hasCard, float size, Vector2 cardSize)
    {
        graphic.iconSize = size;
        graphic.cardSize = cardSize;
        graphic.hideFrame = hasCard;
        // Without a card only sizes and frame visibility change; the graphic's current icon is
        // left untouched.
        if (!hasCard)
        {
            return;
        }

        graphic.icon = _cardTexture;
        graphic.iconUV = FULL_UV;
        graphic.iconClip = FULL_UV;
    }

    /// <summary>
    /// 按稀有度克隆卡片预制体，填入当前格子的图标，并渲染进离屏 RenderTexture。
    /// </summary>
    private bool RenderCard()
    {
        GameObject prefab = GetCardPrefab(_cardRarity);
        RectTransform cell = _cardCell;
        if (prefab == null || cell == null)
        {
            return false;
        }

        // The texture must exist before CreateCaptureRoot receives it, and any earlier rig is torn
        // down first, so at most one capture root exists.
        EnsureCardTexture();
        ReleaseCapture();

        GameObject root = CreateCaptureRoot(
            prefab,
            GetCellSprite(cell, CELL_HINT),
            GetCellSprite(cell, CELL_ICON),
            GetCellSprite(cell, CELL_BK),
            _cardTexture,
            out Camera captureCamera,
            out _cardViewSize,
            out _cardFrameHeight,
            out _cardVisibleSize);
        if (root == null)
        {
            return false;
        }

        _captureRoot = root;
        root.SetActive(true);
        // Forces canvas layout so the cloned card's sizes are final before the single manual
        // render.
        Canvas.ForceUpdateCanvases();
        captureCamera.Render();
        // The rig is destroyed CAPTURE_HOLD_FRAMES frames later unless a newer capture has
        // replaced it.
        ReleaseCaptureNextFrame(root).Forget();
        return true;
    }

    private GameObject GetCardPrefab(string rarity)
    {
        // Unknown rarities use the R prefab, following ToRarity.
        return ToRarity(rarity) switch
        {
            SkillRarity.SR => _cardPrefabSR,
            SkillRarity.SSR => _cardPrefabSSR,
            _ => _cardPrefabR
        };
    }

    /// <summary>按路径取格子上启用节点的 Image sprite。</summary>
    private static Sprite GetCellSprite(RectTransform cell, string path)
    {
        Transform node = cell.Find(path);
        // A node whose own active flag is off yields null, so hidden hint or background layers are
        // not copied.
        if (node == null || !node.gameObject.activeSelf)
        {
            return null;
        }

        Image image = node.GetComponent<Image>();
        return image == null ? null : image.sprite;
    }

    /// <summary>把图标写进克隆出来的卡片；没有图标时按 hideWhenEmpty 隐藏节点，否则保留预制体原样</summary>
    private static void SetCardSprite(RectTransform card, string path, Sprite sprite, bool hideWhenEmpty)
    {
        Transform node = card.Find(path);
        Image image = node == null ? null : node.GetComponent<Image>();
        if (image == null)
        {
            return;
        }

        if (sprite != null)
        {
            image.sprite = sprite;
        }
        else if (hideWhenEmpty)
        {
            node.gameObject.SetActive(false);
        }
    }

    private async UniTaskVoid ReleaseCaptureNextFrame(GameObject root)
    {
        await UniTask.DelayFrame(CAPTURE_HOLD_FRAMES);
        // A newer RenderCard may have replaced the root; that one is left to its own timer.
        if (_captureRoot == root)
        {
            ReleaseCapture();
        }
    }

    /// <summary>
    /// Detaches the camera from the shared texture before destroying the rig, so the RenderTexture
    /// outlives it. Does nothing when no rig exists.
    /// </summary>
    private void ReleaseCapture()
    {
        if (_captureRoot == null)
        {
            return;
        }

        Camera camera = _captureRoot.GetComponentInChildren<Camera>(true);
        if (camera != null)
        {
            camera.targetTexture = null;
        }

        _captureRoot.SetActive(false);
        UnityEngine.Object.Destroy(_captureRoot);
        _captureRoot = null;
    }

    private void EnsureCardTexture()
    {
        // Covers both a texture never made and one whose GPU contents were released.
        if (_cardTexture == null)
        {
            _cardTexture = CreateCardTexture();
        }

        if (!_cardTexture.IsCreated())
        {
            _cardTexture.Create();
        }
    }

    /// <summary>
    /// 512×512 ARGB32 with a 24-bit depth buffer, no mipmaps, bilinear filtering and clamped edges.
    /// </summary>
    private static RenderTexture CreateCardTexture()
    {
        return new RenderTexture(CARD_TEXTURE_SIZE, CARD_TEXTURE_SIZE, 24, RenderTextureFormat.ARGB32)
        {
            name = "SkillUpgradeFxCard",
            useMipMap = false,
            autoGenerateMips = false,
            filterMode = FilterMode.Bilinear,
            wrapMode = TextureWrapMode.Clamp
        };
    }

    /// <summary>
    /// Largest absolute edge coordinate, never below extent; xMin -30, xMax 50, yMin -10, yMax 20
    /// with extent 40 gives 50.
    /// </summary>
    private static float GetExtent(Rect rect, float extent)
    {
        return Mathf.Max(extent,
            Mathf.Abs(rect.xMin),
            Mathf.Abs(rect.xMax),
            Mathf.Abs(rect.yMin),
            Mathf.Abs(rect.yMax));
    }

    /// <summary>
    /// Target's rect in space's local coordinates from its bottom-left and top-right world corners;
    /// Min and Max reorder them when rotation or negative scale swaps the axes.
    /// </summary>
    private static Rect GetRectIn(RectTransform target, RectTransform space)
    {
        target.GetWorldCorners(_corners);
        Vector3 min = space.InverseTransformPoint(_corners[0]);
        Vector3 max = space.InverseTransformPoint(_corners[2]);
        return Rect.MinMaxRect(
            Mathf.Min(min.x, max.x),
            Mathf.Min(min.y, max.y),
            Mathf.Max(min.x, max.x),
            Mathf.Max(min.y, max.y));
    }

    /// <summary>
    /// Shifts the rect so origin becomes (0, 0) and keeps its size; position (10, 20) with origin
    /// (4, 5) becomes (6, 15).
    /// </summary>
    private static Rect Offset(Rect rect, Vector2 origin)
    {
        return new Rect(rect.position - origin, rect.size);
    }
}
