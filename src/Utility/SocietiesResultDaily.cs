/*
 * Builds and drives the result panel for the club day boss and club week boss modes, sitting on
 * the ResultDaily node and its frame. The constructor looks up scene nodes through the shared
 * cache and records the frame's base layout. It then creates its own UI at runtime: the result
 * word and streak, an HP value text cloned from the detail text, an info icon, the HP gauge, the
 * badge shine and, when the hierarchy fits, spotlights and confetti. Apply reads the game mode and
 * the player's result data, then fills either the week damage text or the rank badge, HP texts and
 * gauge. ApplyHeader then swaps the title art, and PlayEntrance builds a single DOTween sequence
 * for the entrance. ShowRewardArea times the reward card count-ups from that sequence's start,
 * while Reset and StopEntrance kill tweens and return animated nodes to rest.
 */
using System.Collections.Generic;
using System.Globalization;
using DG.Tweening;
using Lobby;
using QUAMEDOR;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Utility.DataTable;
using Utility.Other;
using Utility.Singleton;

namespace Utility
{
  /// <summary>
  /// 데이 보스(6)/주간 보스(7) 결과 UI.
  /// ResultDaily 노드에 랭크 뱃지, 남은 HP 게이지, 누적 데미지를 표시하고
  /// 결과 화면 등장 연출(단어 슬램, 뱃지 스탬프, 숫자 롤, 승리 연출)을 얹는다.
  /// </summary>
  public sealed class SocietiesResultDaily
  {
    // ResultDaily
    private const string NodeResultDaily = "ResultDaily";

    // 박스 타이틀
    private const string NodeImgTitleBar = "img_OverTitle";
    private const string NodeTxtBoxTitle = "txt_ResultBoxTitle";

    // ResultDaily
    private const string NodeImgRankBox   = "img_ChallengeRankBox";
    private const string NodeImgRankBadge = "img_ChallengeRankBadge";
    private const string NodeTxtRankLetter = "txt_ChallengeResultRank";
    private const string NodeTxtUnreached = "txt_ChallengeResultUnreached";
    private const string NodeTxtDetail    = "txt_ChallengeResultDetail";
    private const string NodeTxtWeekDamageLabel = "txt_WeekDamageLabel";
    private const string NodeTxtWeekDamageValue = "txt_WeekDamageValue";
    private const string NodeTxtRewardRequirement = "txt_RewardRequirement";

    // 결과 타이틀
    private const string NodeSpineTitle    = "spine_title";
    private const string NodeImgFinishTitle = "img_FinishTitle";

    // 데이 보스일 때 박스 상단 프레임에 더하는 높이.
    private const float DayBossFrameExtra = 42f;

    // 남은 HP 라벨/숫자 배치.
    private const float HpLabelX = 136f;
    private const float HpLabelTop = 133f;
    private const float HpLabelWidth = 600f;
    private const float HpLabelHeight = 65f;
    private const int HpLabelFontSize = 39;
    private const float HpValueX = 137f;
    private const float HpValueTop = 200f;
    private const float HpValueWidth = 574f;
    private const float HpValueHeight = 75f;
    private const int HpValueFontSize = 62;
    private const string NodeTxtHpValue = "txt_ChallengeResultHpValue";
    /// <summary>
    /// Used by SetUnreachedLabel through PlaceTop, so X is measured from the parent's horizontal
    /// center and Top is the distance down from the parent's top edge.
    /// </summary>
    private const float UnreachedCenterX = -342.5f;
    private const float UnreachedTop = 375f;
    private const float UnreachedWidth = 185f;
    private const float UnreachedHeight = 47f;
    private const int UnreachedFontSize = 31;
    private static readonly Color UnreachedColor = new Color32(101, 118, 130, 255);

    /// <summary>
    /// The icon's target center is given in ResultDaily space (X from its center, depth below its
    /// top edge); BuildInfoIcon converts it into an offset from the badge box center.
    /// </summary>
    private const string NodeInfoIcon = "img_GradeInfo";
    private const float InfoIconCenterX = -215f;
    private const float InfoIconCenterDepth = 392f;
    private const float InfoIconSize = 44f;
    private const float InfoIconRingSize = 41f;
    private const float InfoIconFillSize = 35f;
    private const int InfoIconFontSize = 31;
    private const string InfoIconGlyph = "i";
    private static readonly Color InfoIconColor = new Color32(53, 53, 53, 255);

    // 남은 HP 게이지. 등급 눈금은 MINOR_GRADE_DMG_PCT 기준값에 맞춘다.
    private const string NodeHpGauge = "HpGauge";
    /// <summary>
    /// The gauge root is anchored at the top center of ResultDaily; every shape and label inside it
    /// is placed from the gauge's own top-left corner by SetTopLeft.
    /// </summary>
    private const float GaugeCenterX = 139f;
    private const float GaugeTop = 302f;
    private const float GaugeWidth = 554f;
    private const float GaugeLetterHeight = 42f;
    private const float GaugeLetterWidth = 56f;
    private const float GaugeLetterOffsetX = -25f;
    private const int GaugeLetterFontSize = 27;
    private const float GaugeTrackTop = 49f;
    private const float GaugeTrackHeight = 30f;
    private const float GaugeTrackInset = 3f;
    private const float GaugeFillRadius = 8f;
    private const float GaugeZoneRadius = 12f;
    private const float GaugeTickWidth = 4f;
    private const float GaugeTickTop = 43f;
    private const float GaugeTickHeight = 42f;
    private static readonly Color GaugeTrackColor = new Color32(53, 53, 53, 255);
    private static readonly Color GaugeUnrankedZoneColor = new Color32(99, 105, 115, 255);
    private static readonly Color GaugeFillColor = new Color32(237, 121, 108, 255);
    private static readonly Color GaugeTickColor = Color.white;
    private static readonly Color GaugeLetterActiveColor = new Color32(244, 156, 34, 255);
    private static readonly Color GaugeLetterColor = new Color32(132, 148, 163, 255);

    // 박스 타이틀바 위에 얹는 결과 단어 이미지.
    private const string NodeImgResultWord = "img_ResultWord";
    /// <summary>
    /// Pads are in source sprite pixels and get scaled by ResultWordWidth / ResultWordSourceWidth;
    /// for example a pad of 27 becomes 27 * 590 / 962 ≈ 16.56, so the word's left offset is 9 -
    /// 16.56 ≈ -7.56.
    /// </summary>
    private const float ResultWordSourceWidth = 962f;
    private const float ResultWordWidth = 590f;
    private const float ResultWordHeight = 177f;
    private const float ResultWordVisibleLeft = 9f;
    private const float ResultWordOverlap = 19f;
    private const float ResultWordPadVictory = 4f;
    private const float ResultWordPadDefeat = 27f;
    private const float ResultWordPadFinish = 16f;

    // HP 게이지 마커.
    private const float GaugeMarkerWidth = 22f;
    private const float GaugeMarkerHeight = 13f;
    private const float GaugeMarkerTop = 87f;
    private static readonly Color GaugeMarkerColor = new Color32(53, 53, 53, 255);

    // 등급 뱃지.
    private const string NodeResultFraction = "ResultFraction";
    private const string NodeResultAward = "ResultAward";
    private static readonly Vector2 RankBadgeSize = new Vector2(294f, 256f);

    // 승리 연출(스포트라이트/컨페티)을 붙일 래퍼.
    private const string NodeScaledContentWrapper = "ScaledContentWrapper";
    
    // ── 결과 등장 연출 ────────────────────────────────

    private const float DesignWidth = 1080f;
    private const float DesignHeight = 2400f;
    /// <summary>
    /// Every delay below is an absolute time in seconds on the entrance sequence: word slam at 0,
    /// streak at 0.05, panel pop at 0.28, HP or damage roll at 0.6, badge stamp at 0.66, confetti
    /// at 1, spotlights at 1.1, first shine at 1.4.
    /// </summary>
    private const float WordSlamDuration = 0.42f;
    private const float WordSlamOffsetX = -520f;
    private const float WordSlamScale = 1.5f;
    private const float WordSlamRotation = 6f;
    private const float WordSlamFadeRatio = 0.7f;
    private const float StreakDelay = 0.05f;
    private const float StreakDuration = 0.5f;
    private const float StreakFromX = -700f;
    private const float StreakToX = 600f;
    private const float StreakPeakAlpha = 0.9f;
    private const float StreakPeakRatio = 0.4f;
    private const float StreakWidth = 1500f;
    private const float StreakHeight = 16f;
    private const float StreakAboveBox = 72f;
    private const float PanelPopDelay = 0.28f;
    private const float PanelPopDuration = 0.34f;
    private const float PanelPopFromScale = 0.82f;
    private const float StampDelay = 0.66f;
    private const float StampDuration = 0.4f;
    private const float StampFromScale = 2.3f;
    private const float StampRotation = 14f;
    private const float ShineFirstDelay = 1.4f;
    private const float ShineInterval = 2.6f;
    private const float ShineSweepRatio = 0.35f;
    private const float ShineAlpha = 0.55f;
    private const float ShineWidthRatio = 0.34f;
    private const float ShineHeightRatio = 0.86f;
    private const float ShineTravelRatio = 0.75f;
    private const float HpRunDelay = 0.6f;
    private const float HpRunDuration = 0.65f;
    private const float WeekDamageRunDelay = 0.6f;
    private const float WeekDamageRunDuration = 0.8f;
    private const float RewardRunGap = 0.06f;
    private const float RewardRunDuration = 0.45f;
    private const float LetterPunchScale = 0.4f;
    private const float LetterPunchDuration = 0.25f;
    private const float ConfettiDelay = 1f;
    private const float SpotDelay = 1.1f;
    private const float SpotDuration = 0.5f;
    private const float SpotAlpha = 0.42f;
    private const float SpotWidth = 180f;
    private const float SpotHeight = 680f;
    private const float SpotBottomCenterX = 200f;
    private const float SpotBottomY = 2240f;
    /// <summary>
    /// One spotlight is created for each angle; all three share the same bottom pivot point, so the
    /// rotations fan them out from one spot.
    /// </summary>
    private static readonly float[] SpotRotations = { 0f, 27f, -27f };
    private static readonly Color SpotColor = new Color32(255, 246, 214, 255);

    private readonly GameObject _resultDaily;

    private readonly Image _imgTitleBar;
    private readonly Text _txtBoxTitle;

    private readonly GameObject _imgRankBox;
    private readonly Image _imgRankBadge;
    private readonly GameObject _txtRankLetter;
    private readonly Text _txtUnreached;
    private readonly Text _txtDetail;
    private readonly Text _txtWeekDamageLabel;
    private readonly Text _txtWeekDamageValue;
    private readonly Text _txtRewardRequirement;

    private readonly SkeletonGraphic _spineTitle;
    private readonly GameObject _imgFinishTitle;

    private readonly Sprite _spriteTitleBarDay;
    private readonly Sprite _spriteTitleBarWeek;
    private readonly Sprite _spriteResultWordDay;
    private readonly Sprite _spriteResultWordWeek;
    /// <summary>
    /// Chosen once from the canvas type: the victory canvas uses the victory pad and every other
    /// canvas uses the defeat pad; week boss results use the finish pad instead.
    /// </summary>
    private readonly float _resultWordPadDay;
    private readonly Sprite[] _spriteRankBadges;

    /// <summary>
    /// Created by BuildResultWord under either the effect container or the box top; which of the
    /// two is its parent decides how ApplyResultWord positions it.
    /// </summary>
    private Image _imgResultWord;

    private RectTransform _hpGauge;
    private RectTransform _hpGaugeFill;
    private RectTransform _hpGaugeUnrankedZone;
    /// <summary>
    /// Ticks and grade letters are index-aligned pairs; EnsureGaugeMarks only appends, and
    /// ApplyHpGauge hides the entries past the current threshold count.
    /// </summary>
    private readonly List<RectTransform> _hpGaugeTicks = new List<RectTransform>();
    private readonly List<Text> _hpGaugeLetters = new List<Text>();
    private RectTransform _hpGaugeMarker;
    private Text _txtHpValue;

    /// <summary>
    /// Final remaining HP percent for the day boss, or -1 when no HP text could be made; the HP
    /// roll only runs when it is at least 0.
    /// </summary>
    private int _hpPercent = -1;
    /// <summary>
    /// Last percent drawn by SetGaugeHp; ShowHp compares against it to skip redundant redraws, and
    /// -1 forces the next draw.
    /// </summary>
    private int _hpShown = -1;
    /// <summary>
    /// Base layout captured once in the constructor; ApplyFrameExtra always offsets from these
    /// values, so repeated calls do not accumulate.
    /// </summary>
    private Vector2 _frameBaseSize;
    private Vector2 _frameBasePos;
    private Vector2 _awardBasePos;
    private Vector2 _rewardRequirementBasePos;
    /// <summary>
    /// Grade thresholds in hundredths of a percent (10000 = 100%); null while the gauge is hidden,
    /// which makes SetGaugeHp skip drawing.
    /// </summary>
    private int[] _gaugeThreshold;
    /// <summary>
    /// Per letter, whether the shown HP is at or below that letter's threshold; a letter punches
    /// only on the false-to-true change.
    /// </summary>
    private bool[] _letterPassed = new bool[0];
    /// <summary>
    /// Week boss damage kept for the count-up roll; -1 means there is nothing to roll.
    /// </summary>
    private long _weekDamage = -1;

    /// <summary>
    /// Parent of the ResultFraction node; the word, streak and spotlights attach relative to it.
    /// </summary>
    private readonly RectTransform _fxContainer;
    private readonly RectTransform _boxTop;
    private readonly GameObject _resultAward;
    private readonly bool _isVictoryCanvas;
    private readonly List<SocietiesResultFxGraphic> _spotlights = new List<SocietiesResultFxGraphic>();
    private Vector3 _wordRestPos;
    private RectTransform _streak;
    private SocietiesResultFxGraphic _streakGraphic;
    private Vector3 _streakRestPos;
    private SocietiesResultFxGraphic _badgeShine;
    private RewardConfettiGraphic _confettiBack;
    private RewardConfettiGraphic _confettiFront;
    private Sequence _entrance;
    private Sequence _shineLoop;
    /// <summary>
    /// Time.time at which PlayEntrance started, or -1 when no entrance is running; ArmRewardCountUp
    /// does nothing while it is negative.
    /// </summary>
    private float _entranceStartTime = -1f;
    /// <summary>
    /// Offset from the entrance start at which reward cards begin counting; set by PlayEntrance to
    /// the number roll's end plus a small gap.
    /// </summary>
    private float _rewardRunDelay;

    public bool IsWeekBoss { get; private set; }

    /// <summary>
    /// 데이(6)/주간(7) 보스 결과인지.
    /// </summary>
    public bool IsClubBoss { get; private set; }

    /// <summary>
    /// 미도달이면 true.
    /// </summary>
    public bool HideRewardCards { get; private set; }

    /// <summary>
    /// 보스 랭크(0 이하=미도달). 데이 보스에서만 설정된다.
    /// </summary>
    public int Rank { get; private set; }

    /// <summary>
    /// 뱃지 박스가 ResultDaily(데이 보스 테마) 위에 표시되어 있는지.
    /// </summary>
    public bool HasRankBadge
    {
      // Checks activeSelf rather than activeInHierarchy, so it stays true while an inactive
      // ancestor hides the panel.
      get { return !IsWeekBoss && _resultDaily != null && _resultDaily.activeSelf && _imgRankBox != null && _imgRankBox.activeSelf; }
    }

    /// <summary>
    /// ResultDaily(데이 보스 테마) 위에 얹힌 등급 뱃지 박스.
    /// </summary>
    public GameObject RankBadgeNode
    {
      get { return _imgRankBox; }
    }

    /// <param name="cache">GameObject 캐시</param>
    /// <param name="root">노드들을 찾을 루트</param>
    public SocietiesResultDaily(Dictionary<string, GameObject> cache, Transform root,
      Sprite spriteTitleBarDay, Sprite spriteTitleBarWeek,
      Sprite spriteResultWordDay, Sprite spriteResultWordWeek, bool isVictoryCanvas,
      Sprite[] spriteRankBadges)
    {
      // Each lookup may yield null, hence the ?. chains; every later method checks its node before
      // touching it.
      _resultDaily = Utilities.Select(cache, root, NodeResultDaily);

      _imgTitleBar = Utilities.Select(cache, root, NodeImgTitleBar)?.GetComponent<Image>();
      _txtBoxTitle = Utilities.Select(cache, root, NodeTxtBoxTitle)?.GetComponent<Text>();

      _imgRankBox       = Utilities.Select(cache, root, NodeImgRankBox);
      _imgRankBadge     = Utilities.Select(cache, root, NodeImgRankBadge)?.GetComponent<Image>();
      _txtRankLetter    = Utilities.Select(cache, root, NodeTxtRankLetter);
      _txtUnreached     = Utilities.Select(cache, root, NodeTxtUnreached)?.GetComponent<Text>();
      _txtDetail        = Utilities.Select(cache, root, NodeTxtDetail)?.GetComponent<Text>();
      _txtWeekDamageLabel = Utilities.Select(cache, root, NodeTxtWeekDamageLabel)?.GetComponent<Text>();
      _txtWeekDamageValue = Utilities.Select(cache, root, NodeTxtWeekDamageValue)?.GetComponent<Text>();
      _txtRewardRequirement = Utilities.Select(cache, root, NodeTxtRewardRequirement)?.GetComponent<Text>();

      _spineTitle    = Utilities.Select(cache, root, NodeSpineTitle)?.GetComponent<SkeletonGraphic>();
      _imgFinishTitle = Utilities.Select(cache, root, NodeImgFinishTitle);

      _spriteTitleBarDay = spriteTitleBarDay;
      _spriteTitleBarWeek = spriteTitleBarWeek;
      _spriteResultWordDay = spriteResultWordDay;
      _spriteResultWordWeek = spriteResultWordWeek;
      _resultWordPadDay = isVictoryCanvas ? ResultWordPadVictory : ResultWordPadDefeat;
      _spriteRankBadges = spriteRankBadges;
      _isVictoryCanvas = isVictoryCanvas;
      _resultAward = Utilities.Select(cache, root, NodeResultAward);
      // The effect container is the parent of ResultFraction, not ResultFraction itself.
      _fxContainer = Utilities.Select(cache, root, NodeResultFraction)?.transform.parent as RectTransform;
      // The title bar's parent is the frame that ApplyFrameExtra grows for the day boss.
      _boxTop = _imgTitleBar != null ? _imgTitleBar.transform.parent as RectTransform : null;
      // Must run before any ApplyFrameExtra call, since that method rebuilds layout from the
      // captured base values.
      CaptureFrameBase();

      // BuildResultWord needs _fxContainer and _boxTop already set, and BuildWinFx needs
      // _fxContainer; the build order relies on the assignments above.
      BuildResultWord(_boxTop);
      BuildHpTexts();
      BuildInfoIcon();
      BuildHpGauge();
      BuildBadgeShine();
      BuildWinFx(Utilities.Select(cache, root, NodeScaledContentWrapper)?.transform as RectTransform);
    }

    /// <summary>
    /// 현재 결과에서 데이/주간 보스 여부와 본인 데미지를 읽어 ResultDaily 표시를 갱신한다.
    /// </summary>
    public void Apply()
    {
      // The week boss flag is set only for the club week boss play mode; the club boss flag is set
      // for that mode and for the club boss match mode.
      int cardGameType = CacheData.Inst.GetCardGameType();
      IsWeekBoss = cardGameType == (int)Ixveto_CardGameEnum.ECardGame.PlayMode_ClubWeekBossMatch;
      IsClubBoss = IsWeekBoss || cardGameType == (int)Ixveto_CardGameEnum.ECardGame.PlayMode_ClubBossMatch;
      // Per-result state is cleared on every call so nothing from a previous result carries over,
      // even when the method returns early below.
      HideRewardCards = false;
      Rank = 0;
      _hpPercent = -1;
      _hpShown = -1;
      _weekDamage = -1;
      SetActive(_txtRewardRequirement, false);
      SetText(_txtBoxTitle, IsWeekBoss ? SocietiesBossDefine.WeekBossResultTitle()
        : SocietiesBossDefine.DayBossResultTitle(GameData.Inst.ClubDayBossID));
      // Restores the base frame first; only the day boss branch below adds the extra height back.
      ApplyFrameExtra(0f);

      if (_resultDaily == null)
      {
        return;
      }

      // A negative damage means no usable damage value, for example no row for the local player,
      // and the whole panel is hidden.
      long damage = IsWeekBoss ? GetWeekBossDamage() : GetSelfTotalDamage();
      if (damage < 0)
      {
        _resultDaily.SetActive(false);
        return;
      }

      _resultDaily.SetActive(true);
      // The extra 42 units of frame height apply only to the day boss; other play modes keep the
      // base frame.
      if (!IsWeekBoss && IsClubBoss)
      {
        ApplyFrameExtra(DayBossFrameExtra);
      }
      _txtRankLetter?.SetActive(false);
      _imgRankBox?.SetActive(!IsWeekBoss);
      SetActive(_txtWeekDamageLabel, IsWeekBoss);
      SetActive(_txtWeekDamageValue, IsWeekBoss);
      SetActive(_txtDetail, !IsWeekBoss);
      SetActive(_txtHpValue, false);
      SetActive(_hpGauge, false);
      // The week boss shows only the total damage; rank, badge, HP texts and gauge stay hidden,
      // and the damage is kept so the entrance can roll it from 0.
      if (IsWeekBoss)
      {
        SetUnreachedLabel(false);
        SetText(_txtWeekDamageLabel, SocietiesBossDefine.TotalDamageName());
        SetText(_txtWeekDamageValue, SocietiesBossDefine.DamageText(damage));
        _weekDamage = damage;
        return;
      }

      // Day boss path: a rank of 0 or below is unranked, which also hides the reward cards.
      int rank = GetSelfRank();
      Rank = rank;
      bool unranked = rank <= 0;
      HideRewardCards = unranked;
      SetRankBadge(rank);
      long hpLeft = GetBossHpLeft();
      long hpMax = GetBossHpMax();
      // The HP percent is kept only when HpLeftText yields text; the gauge is fed the percent
      // directly and hides itself when it is negative or no thresholds exist.
      if (!string.IsNullOrEmpty(SocietiesBossDefine.HpLeftText(hpLeft, hpMax)))
      {
        _hpPercent = SocietiesBossDefine.HpLeftPercent(hpLeft, hpMax);
      }

      ApplyHpGauge(SocietiesBossDefine.HpLeftPercent(hpLeft, hpMax));

      // Without a percent, the detail text falls back to the raw damage with invariant thousands
      // separators, e.g. 1234567 becomes "1,234,567".
      if (_hpPercent >= 0)
      {
        SetHpTexts(_hpPercent);
      }
      else
      {
        SetText(_txtDetail, damage.ToString("N0", CultureInfo.InvariantCulture));
        SetActive(_txtHpValue, false);
      }

      SetUnreachedLabel(unranked);
    }

    /// <summary>
    /// Apply 이후에 타이틀바와 결과 단어를 보스 테마로 교체한다.
    /// </summary>
    public void ApplyHeader()
    {
      // Reads IsWeekBoss, so it must run after Apply; a missing theme sprite leaves the current
      // title bar sprite in place.
      Sprite titleBar = IsWeekBoss ? _spriteTitleBarWeek : _spriteTitleBarDay;
      if (_imgTitleBar != null && titleBar != null)
      {
        _imgTitleBar.sprite = titleBar;
      }

      // When the themed word is shown, the finish image and the Spine title are both hidden;
      // otherwise the week boss shows the finish image and the day boss shows the Spine title.
      bool wordApplied = ApplyResultWord();
      _imgFinishTitle?.SetActive(IsWeekBoss && !wordApplied);
      SetSpineTitleVisible(!IsWeekBoss && !wordApplied);
    }

    /// <summary>
    /// 보상 카드 숫자 연출을 예약하고, 미도달이면 보상 요구조건 문구를 하단에 노출한다.
    /// </summary>
    public void ShowRewardArea()
    {
      // Schedules the count-up only if PlayEntrance has already run; otherwise it does nothing.
      ArmRewardCountUp();
      if (_txtRewardRequirement == null)
      {
        return;
      }

      // The requirement text is shown only for unranked results, and only when the defined text is
      // not empty.
      string text = HideRewardCards ? SocietiesBossDefine.RewardRequirementText() : string.Empty;
      bool show = !string.IsNullOrEmpty(text);
      if (show)
      {
        SetText(_txtRewardRequirement, text);
      }
      _txtRewardRequirement.gameObject.SetActive(show);
    }

    /// <summary>
    /// 표시와 연출 상태를 초기화한다.
    /// </summary>
    public void Reset()
    {
      // Tweens are killed first so a running entrance cannot write over the values reset below.
      StopEntrance();

      _entranceStartTime = -1;
      HideRewardCards = false;
      Rank = 0;
      _hpPercent = -1;
      _weekDamage = -1;
      ApplyFrameExtra(0f);
      _resultDaily?.SetActive(false);
      SetActive(_txtRewardRequirement, false);
      if (_imgRankBadge != null)
      {
        _imgRankBadge.sprite = null;
        _imgRankBadge.enabled = false;
      }
      SetText(_txtDetail, string.Empty);
      SetText(_txtHpValue, string.Empty);
      SetActive(_txtHpValue, false);
      SetText(_txtWeekDamageValue, string.Empty);
      _imgFinishTitle?.SetActive(false);
      SetActive(_imgResultWord, false);
      SetActive(_hpGauge, false);
      // The Spine title is made opaque again, undoing a hide by ApplyHeader.
      SetSpineTitleVisible(true);
    }

    /// <summary>
    /// 박스 팝 → 단어 슬램·스트릭 → 뱃지 스탬프 → HP/누적 데미지 숫자 롤 순의 등장 연출.
    /// 승리 화면이면 컨페티와 스포트라이트를 더한다.
    /// </summary>
    public void PlayEntrance(RectTransform panel, CanvasGroup panelGroup)
    {
      // Restarting kills the previous entrance and shine loop and returns their nodes to rest
      // before the new start poses are set.
      StopEntrance();

      _entranceStartTime = Time.time;
      Sequence seq = DOTween.Sequence();
      if (panel != null)
      {
        // SetLink kills the sequence when the panel GameObject is destroyed.
        seq.SetLink(panel.gameObject);
      }

      if (panel != null)
      {
        // The panel starts at 0.82 scale and pops to 1 from 0.28s over 0.34s; OutBack briefly
        // overshoots past 1.
        panel.localScale = Vector3.one * PanelPopFromScale;
        seq.Insert(PanelPopDelay,
          panel.DOScale(Vector3.one, PanelPopDuration).SetEase(Ease.OutBack));
      }

      if (panelGroup != null)
      {
        panelGroup.alpha = 0f;
        seq.Insert(PanelPopDelay, panelGroup.DOFade(1f, PanelPopDuration).SetEase(Ease.OutQuad));
      }

      // Insert uses absolute times, so the order of these calls does not change the timeline.
      InsertWordSlam(seq);
      InsertBadgeStamp(seq);
      float numberDuration = InsertNumberRun(seq);
      // For example, the day boss roll ends at 0.6 + 0.65 = 1.25s, so reward cards start at 1.31s;
      // a week roll gives 1.46s; with no roll the delay is 0.06s.
      _rewardRunDelay = numberDuration + RewardRunGap;
      if (_isVictoryCanvas)
      {
        InsertWinFx(seq);
      }

      _entrance = seq;
    }

    /// <summary>
    /// 뱃지 박스부터 canvasRoot까지의 CanvasGroup에 다시 상호작용을 켠다.
    /// </summary>
    public void EnableInput(Transform canvasRoot)
    {
      if (_imgRankBox == null)
      {
        return;
      }

      // Walks from the badge box up to canvasRoot, which is left unchanged; if canvasRoot is not
      // an ancestor, the walk goes to the scene root.
      for (Transform t = _imgRankBox.transform; t != null && t != canvasRoot; t = t.parent)
      {
        CanvasGroup group = t.GetComponent<CanvasGroup>();
        if (group != null)
        {
          group.blocksRaycasts = true;
          group.interactable = true;
        }
      }
    }

    /// <summary>
    /// 현재 TableResult에서 본인 플레이어 데이터.
    /// </summary>
    public static Player GetSelfResult()
    {
      // Returns the first row whose Account equals the local user's account, or null when no table
      // or row exists.
      TableResult table = GameData.Inst.TableResultInfo;
      if (table?.Players == null)
      {
        return null;
      }

      foreach (Player player in table.Players)
      {
        if (player.Account == GameData.Inst.UserPlayerData.Account)
        {
          return player;
        }
      }

      return null;
    }

    private void SetUnreachedLabel(bool show)
    {
      if (_txtUnreached == null)
      {
        return;
      }

      // Layout, font size, color and text are reapplied on each show; hiding only deactivates the
      // node.
      if (show)
      {
        PlaceTop(_txtUnreached.rectTransform, UnreachedCenterX, UnreachedTop,
          UnreachedWidth, UnreachedHeight);
        _txtUnreached.fontSize = UnreachedFontSize;
        _txtUnreached.color = UnreachedColor;
        _txtUnreached.alignment = TextAnchor.MiddleCenter;
        SetText(_txtUnreached, SocietiesBossDefine.UnreachedName());
      }

      _txtUnreached.gameObject.SetActive(show);
    }

    private void SetHpTexts(int hpPercent)
    {
      SplitHpLeftText(hpPercent, out string label, out string value);
      SetText(_txtDetail, label);
      SetText(_txtHpValue, value);
      SetActive(_txtHpValue, _txtHpValue != null && !string.IsNullOrEmpty(value));
    }

    /// <summary>
    /// Splits the HP text into a label and a value shown in separate text objects. With a template
    /// containing "{0}", the label is the text before it and the value is the rest with the number
    /// substituted; for example "X {0}%" with 37 gives "X" and "37%". Without one, the last
    /// occurrence of the number in the full text splits it.
    /// </summary>
    private static void SplitHpLeftText(int hpPercent, out string label, out string value)
    {
      string full = SocietiesBossDefine.HpLeftText(hpPercent, 100);
      string template = SocietiesBossDefine.Msg(31017, string.Empty);
      int placeholder = string.IsNullOrEmpty(template) ? -1 : template.IndexOf("{0}", System.StringComparison.Ordinal);
      string number = hpPercent.ToString(CultureInfo.InvariantCulture);
      if (placeholder < 0)
      {
        int numberAt = full.LastIndexOf(number, System.StringComparison.Ordinal);
        // A number found at index 0 falls to the else branch, which keeps the whole text as the
        // label and uses the number plus "%" as the value.
        if (numberAt > 0)
        {
          label = full.Substring(0, numberAt).Trim();
          value = full.Substring(numberAt).Trim();
        }
        else
        {
          label = full;
          value = number + "%";
        }
        return;
      }

      label = template.Substring(0, placeholder).Trim();
      value = template.Substring(placeholder).Replace("{0}", number).Trim();
    }

    private void CaptureFrameBase()
    {
      if (_boxTop != null)
      {
        _frameBaseSize = _boxTop.sizeDelta;
        _frameBasePos = _boxTop.anchoredPosition;
      }

      if (_resultAward != null)
      {
        if (_resultAward.transform is RectTransform award)
        {
          _awardBasePos = award.anchoredPosition;
        }
      }

      if (_txtRewardRequirement != null)
      {
        _rewardRequirementBasePos = _txtRewardRequirement.rectTransform.anchoredPosition;
      }
    }

    /// <summary>
    /// Grows the frame by extra while its top edge stays fixed: with pivot y 0.5 and extra 42,
    /// height rises by 42 and the position drops by 21. The award node and requirement text move
    /// down by the full 42 to stay below the frame.
    /// </summary>
    private void ApplyFrameExtra(float extra)
    {
      if (_boxTop != null)
      {
        _boxTop.sizeDelta = new Vector2(_frameBaseSize.x, _frameBaseSize.y + extra);
        _boxTop.anchoredPosition = new Vector2(_frameBasePos.x, _frameBasePos.y - extra * (1f - _boxTop.pivot.y));
      }

      if (_resultAward != null)
      {
        if (_resultAward.transform is RectTransform award)
        {
          award.anchoredPosition = new Vector2(_awardBasePos.x, _awardBasePos.y - extra);
        }
      }

      if (_txtRewardRequirement != null)
      {
        _txtRewardRequirement.rectTransform.anchoredPosition = new Vector2(_rewardRequirementBasePos.x,
          _rewardRequirementBasePos.y - extra);
      }
    }

    /// <summary>
    /// Anchors and pivots at top center, then places the rect so its top edge sits top units below
    /// the parent's top.
    /// </summary>
    private static void PlaceTop(RectTransform rect, float centerX, float top, float width, float height)
    {
      if (rect == null)
      {
        return;
      }

      rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 1f);
      rect.pivot = new Vector2(0.5f, 1f);
      rect.anchoredPosition = new Vector2(centerX, -top);
      rect.sizeDelta = new Vector2(width, height);
    }

    private void BuildHpTexts()
    {
      if (_txtDetail == null)
      {
        return;
      }

      // Clones the detail text so the value inherits its font and style, then restyles it; the
      // detail text itself is repositioned below to act as the label above the value.
      _txtHpValue = Object.Instantiate(_txtDetail,
        _txtDetail.transform.parent, false);
      _txtHpValue.name = NodeTxtHpValue;
      _txtHpValue.raycastTarget = false;
      _txtHpValue.fontSize = HpValueFontSize;
      _txtHpValue.alignment = TextAnchor.MiddleCenter;
      _txtHpValue.horizontalOverflow = HorizontalWrapMode.Overflow;
      _txtHpValue.verticalOverflow = VerticalWrapMode.Overflow;
      PlaceTop(_txtHpValue.rectTransform, HpValueX, HpValueTop,
        HpValueWidth, HpValueHeight);
      _txtHpValue.gameObject.SetActive(false);

      _txtDetail.fontSize = HpLabelFontSize;
      _txtDetail.alignment = TextAnchor.MiddleCenter;
      PlaceTop(_txtDetail.rectTransform, HpLabelX, HpLabelTop, HpLabelWidth, HpLabelHeight);
    }

    private void BuildInfoIcon()
    {
      if (_imgRankBox == null || _resultDaily == null)
      {
        return;
      }

      RectTransform badge = _imgRankBox.transform as RectTransform;
      RectTransform daily = _resultDaily.transform as RectTransform;
      if (badge == null || daily == null)
      {
        return;
      }

      ResultShapeGraphic icon = ResultShapeGraphic.Create(NodeInfoIcon, badge,
        ResultShapeGraphic.ShapeType.Circle, Color.white);
      icon.raycastTarget = true;
      RectTransform iconRect = icon.rectTransform;
      iconRect.anchorMin = iconRect.anchorMax = new Vector2(0.5f, 0.5f);
      iconRect.pivot = new Vector2(0.5f, 0.5f);
      iconRect.sizeDelta = new Vector2(InfoIconSize, InfoIconSize);
      // Works out the badge center in ResultDaily space from the badge's anchor, its
      // anchoredPosition and its pivot-to-center offset, using ResultDaily's size at construction
      // time. The icon is anchored at the badge center, so its position is the target minus that
      // center: with a badge center at (-342, -390), the icon gets (-215 + 342, -392 + 390) =
      // (127, -2).
      Vector2 daySize = daily.rect.size;
      Vector2 badgeInResultDaily = new Vector2((badge.anchorMin.x - 0.5f) * daySize.x,
        (badge.anchorMin.y - 1f) * daySize.y) + badge.anchoredPosition
        + new Vector2((0.5f - badge.pivot.x) * badge.sizeDelta.x,
        (0.5f - badge.pivot.y) * badge.sizeDelta.y);
      Vector2 infoCenterInResultDaily = new Vector2(InfoIconCenterX, -InfoIconCenterDepth);
      iconRect.anchoredPosition = infoCenterInResultDaily - badgeInResultDaily;

      // The dark 35-unit fill sits centered inside the white circle, which is then shrunk to 41
      // units, leaving a 3-unit white ring on each side.
      ResultShapeGraphic filled = ResultShapeGraphic.Create("img_GradeInfoFill", iconRect,
        ResultShapeGraphic.ShapeType.Circle, InfoIconColor);
      RectTransform filledRect = filled.rectTransform;
      filledRect.anchorMin = filledRect.anchorMax = new Vector2(0.5f, 0.5f);
      filledRect.sizeDelta = new Vector2(InfoIconFillSize, InfoIconFillSize);
      filledRect.anchoredPosition = Vector2.zero;
      iconRect.sizeDelta = new Vector2(InfoIconRingSize, InfoIconRingSize);

      // No font asset is loaded; the font is borrowed from an existing text, and is null if
      // neither exists.
      Font font = _txtUnreached != null ? _txtUnreached.font
        : _txtDetail != null ? _txtDetail.font : null;
      GameObject textObj = new GameObject("txt_GradeInfo", typeof(RectTransform))
      {
        layer = badge.gameObject.layer
      };
      RectTransform textRect = (RectTransform)textObj.transform;
      textRect.SetParent(iconRect, false);
      textRect.anchorMin = textRect.anchorMax = new Vector2(0.5f, 0.5f);
      textRect.sizeDelta = new Vector2(InfoIconSize, InfoIconSize);
      textRect.anchoredPosition = new Vector2(0f, 2f);
      Text text = textObj.AddComponent<Text>();
      text.font = font;
      text.fontSize = InfoIconFontSize;
      text.alignment = TextAnchor.MiddleCenter;
      text.horizontalOverflow = HorizontalWrapMode.Overflow;
      text.verticalOverflow = VerticalWrapMode.Overflow;
      text.color = Color.white;
      text.raycastTarget = false;
      text.text = InfoIconGlyph;
    }

    private void SetRankBadge(int rank)
    {
      if (_imgRankBadge == null)
      {
        return;
      }

      // A sprite from the supplied rank badge array wins and gets the fixed 294x256 size;
      // otherwise an icon is looked up by name. The image is disabled when neither gives a sprite.
      Sprite hex = GetHexBadge(rank);
      if (hex != null)
      {
        _imgRankBadge.rectTransform.sizeDelta = RankBadgeSize;
      }
      else
      {
        hex = ResourceService.Inst.GetScoreIcon(SocietiesBossDefine.RankBadgeSpriteName(rank));
      }

      _imgRankBadge.sprite = hex;
      _imgRankBadge.preserveAspect = true;
      _imgRankBadge.enabled = hex != null;
    }

    private Sprite GetHexBadge(int rank)
    {
      if (_spriteRankBadges == null || _spriteRankBadges.Length == 0)
      {
        return null;
      }

      // A rank outside the array, including negative ranks, falls back to index 0; rank 0 uses
      // index 0 as well.
      int index = rank >= 0 && rank < _spriteRankBadges.Length ? rank : 0;
      return _spriteRankBadges[index];
    }

    private bool ApplyResultWord()
    {
      if (_imgResultWord == null)
      {
        return false;
      }

      Sprite word = IsWeekBoss ? _spriteResultWordWeek : _spriteResultWordDay;
      if (word == null)
      {
        _imgResultWord.gameObject.SetActive(false);
        return false;
      }

      // The offset puts the word's left edge relative to the box's top-left corner, shifted down
      // by the overlap so the word sits 19 units over the top of the bar.
      float pad = IsWeekBoss ? ResultWordPadFinish : _resultWordPadDay;
      Vector2 topLeftOffset = new Vector2(
        ResultWordVisibleLeft - pad * ResultWordWidth / ResultWordSourceWidth,
        -ResultWordOverlap);
      _imgResultWord.sprite = word;
      RectTransform rect = _imgResultWord.rectTransform;
      rect.localScale = Vector3.one;
      rect.localRotation = Quaternion.identity;
      SetAlpha(_imgResultWord, 1f);

      // Detached mode: the word is centered in effect container space, so its center is the box's
      // top-left plus the offset plus half of 590x177.
      if (IsWordDetached() && TryGetTopLeft(_boxTop, _fxContainer, out Vector2 boxTopLeft))
      {
        Vector2 center = boxTopLeft + topLeftOffset
          + new Vector2(ResultWordWidth, ResultWordHeight) * 0.5f;
        rect.localPosition = new Vector3(center.x, center.y, 0f);
        // Saved as the rest pose that the slam tweens toward and that StopEntrance restores.
        _wordRestPos = rect.localPosition;
        if (_streak != null)
        {
          // The streak is centered horizontally on the box and sits 72 units above its top edge.
          _streakRestPos = new Vector3(boxTopLeft.x + _boxTop.rect.width * 0.5f,
            boxTopLeft.y + StreakAboveBox, 0f);
          _streak.localPosition = _streakRestPos;
          _streak.SetAsLastSibling();
        }
        // Sent to the last sibling after the streak, so the word draws over the streak.
        rect.SetAsLastSibling();
      }
      else
      {
        // Attached mode: a bottom-left pivot on a top-left anchor makes the offset place the
        // word's bottom-left corner relative to the bar's top-left.
        rect.anchorMin = rect.anchorMax = new Vector2(0f, 1f);
        rect.pivot = Vector2.zero;
        rect.anchoredPosition = topLeftOffset;
        rect.SetAsLastSibling();
      }
      _imgResultWord.gameObject.SetActive(true);
      return true;
    }

    private bool IsWordDetached()
    {
      return _imgResultWord != null && _fxContainer != null
        && _imgResultWord.transform.parent == _fxContainer;
    }

    private void BuildResultWord(RectTransform boxTop)
    {
      if (boxTop == null)
      {
        return;
      }

      // Detaches whenever the box top lies inside the effect container hierarchy; only detached
      // words get the streak and the slam.
      bool detachFromBarScale = _fxContainer != null && boxTop.IsChildOf(_fxContainer);
      RectTransform rect = CreateRect(NodeImgResultWord,
        detachFromBarScale ? _fxContainer : boxTop);
      if (detachFromBarScale)
      {
        rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
        rect.pivot = new Vector2(0.5f, 0.5f);
      }
      else
      {
        rect.anchorMin = rect.anchorMax = new Vector2(0f, 1f);
        rect.pivot = Vector2.zero;
      }
      rect.sizeDelta = new Vector2(ResultWordWidth, ResultWordHeight);
      _imgResultWord = rect.gameObject.AddComponent<Image>();
      _imgResultWord.raycastTarget = false;
      _imgResultWord.preserveAspect = true;
      rect.gameObject.SetActive(false);

      if (!detachFromBarScale)
      {
        return;
      }

      _streak = CreateRect("fx_ResultWordStreak", _fxContainer);
      _streak.anchorMin = _streak.anchorMax = new Vector2(0.5f, 0.5f);
      _streak.pivot = new Vector2(0.5f, 0.5f);
      _streak.sizeDelta = new Vector2(StreakWidth, StreakHeight);
      _streakGraphic = _streak.gameObject.AddComponent<SocietiesResultFxGraphic>();
      _streakGraphic.FxShape = SocietiesResultFxGraphic.Shape.Streak;
      _streakGraphic.color = new Color(1f, 1f, 1f, 0f);
      _streak.gameObject.SetActive(false);
    }

    private void BuildBadgeShine()
    {
      if (_imgRankBadge == null)
      {
        return;
      }

      // A Mask on the badge clips the shine to the badge sprite, and showMaskGraphic keeps the
      // badge itself visible.
      Mask mask = _imgRankBadge.gameObject.GetComponent<Mask>();
      if (mask == null)
      {
        mask = _imgRankBadge.gameObject.AddComponent<Mask>();
      }
      mask.showMaskGraphic = true;

      RectTransform rect = CreateRect("fx_BadgeShine", _imgRankBadge.transform);
      rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
      rect.pivot = new Vector2(0.5f, 0.5f);
      // The shine is about 100x220, i.e. 34% of the badge width and 86% of its height.
      rect.sizeDelta = new Vector2(RankBadgeSize.x * ShineWidthRatio,
        RankBadgeSize.y * ShineHeightRatio);
      _badgeShine = rect.gameObject.AddComponent<SocietiesResultFxGraphic>();
      _badgeShine.FxShape = SocietiesResultFxGraphic.Shape.Shine;
      _badgeShine.color = new Color(1f, 1f, 1f, ShineAlpha);
      rect.gameObject.SetActive(false);
    }

    private void BuildWinFx(RectTransform wrapper)
    {
      // Runs only when the effect container is a direct child of the wrapper, since the sibling
      // indexes below are taken from it.
      if (wrapper == null || _fxContainer == null || _fxContainer.parent != wrapper)
      {
        return;
      }

      foreach (float rotation in SpotRotations)
      {
        RectTransform spotRect = CreateRect("fx_Spotlight", wrapper);
        spotRect.anchorMin = spotRect.anchorMax = new Vector2(0.5f, 0.5f);
        spotRect.pivot = new Vector2(0.5f, 0f);
        spotRect.sizeDelta = new Vector2(SpotWidth, SpotHeight);
        spotRect.localPosition = new Vector3(SpotBottomCenterX - DesignWidth * 0.5f,
          DesignHeight * 0.5f - SpotBottomY, 0f);
        spotRect.localRotation = Quaternion.Euler(0f, 0f, rotation);
        // Inserting at the container's current index pushes the container up, so every spotlight
        // draws behind it.
        spotRect.SetSiblingIndex(_fxContainer.GetSiblingIndex());
        SocietiesResultFxGraphic spot = spotRect.gameObject.AddComponent<SocietiesResultFxGraphic>();
        spot.FxShape = SocietiesResultFxGraphic.Shape.Spotlight;
        spot.color = new Color(SpotColor.r, SpotColor.g, SpotColor.b, 0f);
        spotRect.gameObject.SetActive(false);
        _spotlights.Add(spot);
      }

      // Back confetti goes at the container's index, which places it behind, and front confetti at
      // index + 1, which places it in front.
      _confettiBack = CreateConfetti("fx_ConfettiBack", wrapper, 0, _fxContainer.GetSiblingIndex());
      _confettiFront = CreateConfetti("fx_ConfettiFront", wrapper, 2, _fxContainer.GetSiblingIndex() + 1);
    }

    private static RewardConfettiGraphic CreateConfetti(string name, RectTransform wrapper,
      int layer, int siblingIndex)
    {
      // Stretched to fill the whole wrapper, with raycasts off so it never blocks input.
      RectTransform rect = CreateRect(name, wrapper);
      rect.anchorMin = Vector2.zero;
      rect.anchorMax = Vector2.one;
      rect.offsetMin = rect.offsetMax = Vector2.zero;
      rect.SetSiblingIndex(siblingIndex);
      RewardConfettiGraphic confetti = rect.gameObject.AddComponent<RewardConfettiGraphic>();
      confetti.Layer = layer;
      confetti.raycastTarget = false;
      return confetti;
    }

    private void InsertWordSlam(Sequence seq)
    {
      // The slam runs only for a visible, detached word, since it moves the word in effect
      // container space.
      if (_imgResultWord == null || !_imgResultWord.gameObject.activeSelf
        || !IsWordDetached())
      {
        return;
      }

      RectTransform rect = _imgResultWord.rectTransform;
      // The word starts 520 units left, at 1.5x scale, rotated 6 degrees and transparent. All
      // three transforms return to rest over 0.42s with OutBack, and the fade finishes at 0.42 *
      // 0.7 ≈ 0.29s.
      rect.localPosition = _wordRestPos + new Vector3(WordSlamOffsetX, 0f, 0f);
      rect.localScale = Vector3.one * WordSlamScale;
      rect.localRotation = Quaternion.Euler(0f, 0f, WordSlamRotation);
      SetAlpha(_imgResultWord, 0f);
      seq.Insert(0f, rect.DOLocalMove(_wordRestPos, WordSlamDuration).SetEase(Ease.OutBack));
      seq.Insert(0f, rect.DOScale(Vector3.one, WordSlamDuration).SetEase(Ease.OutBack));
      seq.Insert(0f, rect.DOLocalRotate(Vector3.zero, WordSlamDuration)
        .SetEase(Ease.OutBack));
      seq.Insert(0f, _imgResultWord.DOFade(1f, WordSlamDuration * WordSlamFadeRatio));

      if (_streak == null)
      {
        return;
      }

      // The streak sweeps linearly from 700 left of rest to 600 right between 0.05s and 0.55s. Its
      // alpha rises to 0.9 in the first 0.2s and falls to 0 over the remaining 0.3s, and it is
      // deactivated at the end.
      _streak.localPosition = _streakRestPos + new Vector3(StreakFromX, 0f, 0f);
      _streakGraphic.color = new Color(1f, 1f, 1f, 0f);
      _streak.gameObject.SetActive(true);
      float peakDuration = StreakDuration * StreakPeakRatio;
      seq.Insert(StreakDelay,
        _streak.DOLocalMoveX(_streakRestPos.x + StreakToX, StreakDuration)
          .SetEase(Ease.Linear));
      seq.Insert(StreakDelay,
        _streakGraphic.DOFade(StreakPeakAlpha, peakDuration));
      seq.Insert(StreakDelay + peakDuration, _streakGraphic.DOFade(0f,
        StreakDuration - peakDuration));
      seq.InsertCallback(StreakDelay + StreakDuration, () => _streak.gameObject.SetActive(false));
    }

    private void InsertBadgeStamp(Sequence seq)
    {
      // The stamp needs a visible badge box and an enabled badge image; a failed sprite lookup in
      // SetRankBadge skips it.
      if (!HasRankBadge || _imgRankBadge == null || !_imgRankBadge.enabled)
      {
        return;
      }

      RectTransform rect = _imgRankBadge.rectTransform;
      // The badge starts at 2.3x scale, tilted 14 degrees and transparent. From 0.66s it settles
      // over 0.4s and fades in over 0.2s.
      rect.localScale = Vector3.one * StampFromScale;
      rect.localRotation = Quaternion.Euler(0f, 0f, StampRotation);
      SetAlpha(_imgRankBadge, 0f);
      seq.Insert(StampDelay, rect.DOScale(Vector3.one, StampDuration).SetEase(Ease.OutBack));
      seq.Insert(StampDelay, rect.DOLocalRotate(Vector3.zero, StampDuration)
        .SetEase(Ease.OutBack));
      seq.Insert(StampDelay, _imgRankBadge.DOFade(1f, StampDuration * 0.5f));

      // Only ranked results get the repeating shine, starting at 1.4s.
      if (Rank > 0 && _badgeShine != null)
      {
        seq.InsertCallback(ShineFirstDelay, StartShineLoop);
      }
    }

    private void StartShineLoop()
    {
      // A previous loop is killed first, so only one shine loop runs at a time.
      _shineLoop?.Kill();
      if (_badgeShine == null || _imgRankBadge == null)
      {
        return;
      }

      RectTransform shine = _badgeShine.rectTransform;
      // With a badge width of 294, travel is 220.5. Each loop jumps to -220.5, sweeps to +220.5 in
      // 2.6 * 0.35 = 0.91s, then waits 1.69s; the loop repeats until killed or until the shine
      // object is destroyed.
      float travel = _imgRankBadge.rectTransform.rect.width * ShineTravelRatio;
      shine.anchoredPosition = new Vector2(-travel, 0f);
      shine.gameObject.SetActive(true);
      _shineLoop = DOTween.Sequence()
        .AppendCallback(() => shine.anchoredPosition = new Vector2(-travel, 0f))
        .Append(shine.DOAnchorPosX(travel, ShineInterval * 0.35f).SetEase(Ease.InOutSine))
        .AppendInterval(ShineInterval * 0.65f)
        .SetLoops(-1)
        .SetLink(shine.gameObject);
    }

    /// <summary>
    /// 주간 보스는 누적 데미지를 0에서 최종값까지, 데이 보스는 남은 HP %를 100에서 최종값까지 롤한다.
    /// 숫자 롤이 끝나는 시점을 돌려준다.
    /// </summary>
    private float InsertNumberRun(Sequence seq)
    {
      if (IsWeekBoss)
      {
        // Returns 0 when there is nothing to roll, which leaves the reward delay at just the gap.
        if (_weekDamage < 0 || _txtWeekDamageValue == null || !_resultDaily.activeSelf)
        {
          return 0f;
        }

        long target = _weekDamage;
        // The local shown value lets the tween skip SetText when the rounded value has not changed
        // between frames.
        long shown = -1;

        void ShowDamage(long value)
        {
          if (value == shown)
          {
            return;
          }

          shown = value;
          SetText(_txtWeekDamageValue, SocietiesBossDefine.DamageText(value));
        }

        ShowDamage(0);
        seq.Insert(WeekDamageRunDelay, DOVirtual.Float(0f, 1f, WeekDamageRunDuration,
          t => ShowDamage((long)System.Math.Round(target * (double)t))).SetEase(Ease.OutCubic));
        return WeekDamageRunDelay + WeekDamageRunDuration;
      }

      if (_hpPercent < 0 || _txtDetail == null || !_resultDaily.activeSelf)
      {
        return 0f;
      }

      // The HP rolls down from 100 to the final percent: value = round(100 - (100 - final) * t),
      // so a final of 30 at t 0.5 shows 65. The first frame at 100 does not punch.
      int finalHp = Mathf.Clamp(_hpPercent, 0, 100);
      ShowHp(100, punch: false);
      seq.Insert(HpRunDelay, DOVirtual.Float(0f, 1f, HpRunDuration,
        t => ShowHp(Mathf.RoundToInt(100f - (100f - finalHp) * t), punch: true))
        .SetEase(Ease.OutCubic));
      return HpRunDelay + HpRunDuration;
    }

    private void ShowHp(int hpPercent, bool punch)
    {
      // _hpShown is updated inside SetGaugeHp even when no gauge exists, so the check also holds
      // with the gauge missing.
      if (hpPercent == _hpShown)
      {
        return;
      }
      SetHpTexts(hpPercent);
      SetGaugeHp(hpPercent, punch);
    }

    private void InsertWinFx(Sequence seq)
    {
      // Confetti starts through a callback at 1s. Spotlights are activated at alpha 0 right away
      // and fade to 0.42 from 1.1s over 0.5s.
      if (_confettiBack != null || _confettiFront != null)
      {
        seq.InsertCallback(ConfettiDelay, () =>
        {
          PlayConfetti(_confettiBack);
          PlayConfetti(_confettiFront);
        });
      }

      foreach (SocietiesResultFxGraphic spot in _spotlights)
      {
        spot.color = new Color(SpotColor.r, SpotColor.g, SpotColor.b, 0f);
        spot.gameObject.SetActive(true);
        seq.Insert(SpotDelay, spot.DOFade(SpotAlpha, SpotDuration));
      }
    }

    private static void PlayConfetti(RewardConfettiGraphic confetti)
    {
      if (confetti == null)
      {
        return;
      }
      confetti.gameObject.SetActive(true);
      confetti.Play();
    }

    private void ArmRewardCountUp()
    {
      if (_entranceStartTime < 0f || _resultAward == null)
      {
        return;
      }

      // Converts the absolute start into a delay from now; for example, an entrance at 10.0 with a
      // delay of 1.31 armed at 10.5 gives 0.81. The value may be negative if this runs after that
      // moment. Inactive cards are included.
      float startTime = _entranceStartTime + _rewardRunDelay - Time.time;
      var cards = _resultAward.GetComponentsInChildren<ResultAwardItem>(true);
      foreach (ResultAwardItem card in cards)
      {
        card.ArmCountUp(startTime, RewardRunDuration);
      }
    }

    private void StopEntrance()
    {
      // Besides killing the tweens, every animated node is put back to its rest pose, so an
      // interrupted entrance never leaves a half-scaled or transparent element.
      _entrance?.Kill();
      _entrance = null;
      _shineLoop?.Kill();
      _shineLoop = null;

      if (_imgResultWord != null)
      {
        RectTransform rect = _imgResultWord.rectTransform;
        rect.localScale = Vector3.one;
        rect.localRotation = Quaternion.identity;
        if (IsWordDetached())
        {
          rect.localPosition = _wordRestPos;
        }
        SetAlpha(_imgResultWord, 1f);
      }

      if (_streak != null)
      {
        _streak.gameObject.SetActive(false);
      }

      if (_imgRankBadge != null)
      {
        Transform t = _imgRankBadge.rectTransform;
        t.localScale = Vector3.one;
        t.localRotation = Quaternion.identity;
        SetAlpha(_imgRankBadge, 1f);
      }

      if (_badgeShine != null)
      {
        _badgeShine.gameObject.SetActive(false);
      }

      foreach (Text letter in _hpGaugeLetters)
      {
        // Letter punches are separate tweens outside the sequence, so they are killed and their
        // scale is reset here.
        letter.rectTransform.DOKill();
        letter.rectTransform.localScale = Vector3.one;
      }

      _confettiBack?.Stop();
      _confettiFront?.Stop();
      foreach (SocietiesResultFxGraphic spot in _spotlights)
      {
        spot.gameObject.SetActive(false);
      }
    }

    private static bool TryGetTopLeft(RectTransform node, Transform container, out Vector2 point)
    {
      // Starts at the node's own top-left (xMin, yMax) and adds only localPosition at each step up
      // to the container. It returns false when the container is not an ancestor.
      point = Vector2.zero;
      if (node == null || container == null)
      {
        return false;
      }
      Rect rect = node.rect;
      point = new Vector2(rect.xMin, rect.yMax);
      Transform t = node;
      while (t != null && t != container)
      {
        point += (Vector2)t.localPosition;
        t = t.parent;
      }
      return t == container;
    }

    private static void SetAlpha(Graphic graphic, float alpha)
    {
      if (graphic == null)
      {
        return;
      }
      Color color = graphic.color;
      color.a = alpha;
      graphic.color = color;
    }

    private void BuildHpGauge()
    {
      if (_resultDaily == null)
      {
        return;
      }

      // The gauge root is 554 units wide and 100 units tall, anchored at the top center of
      // ResultDaily, and hidden until ApplyHpGauge has thresholds.
      _hpGauge = CreateRect(NodeHpGauge, _resultDaily.transform);
      _hpGauge.anchorMin = _hpGauge.anchorMax = new Vector2(0.5f, 1f);
      _hpGauge.pivot = new Vector2(0.5f, 1f);
      _hpGauge.anchoredPosition = new Vector2(GaugeCenterX, -GaugeTop);
      _hpGauge.sizeDelta = new Vector2(GaugeWidth, 100f);

      // The track is a 30-unit pill at top 49. The zone and fill are 24 units tall at top 52,
      // which centers them in the track, and both start at zero width.
      CreateGaugeShape("img_HpTrack", GaugeTrackColor, 15f, 0f,
        GaugeTrackTop, GaugeWidth, GaugeTrackHeight);
      ResultShapeGraphic zone = CreateGaugeShape("img_HpUnrankedZone",
        GaugeUnrankedZoneColor, GaugeZoneRadius, 0f, 52f, 0f, 24f);
      // The zone's left end is square, where it begins at the first threshold.
      zone.RoundLeft = false;
      _hpGaugeUnrankedZone = zone.rectTransform;
      _hpGaugeFill = CreateGaugeShape("img_HpFill", GaugeFillColor, GaugeFillRadius,
        GaugeTrackInset, 52f, 0f, 24f).rectTransform;
      ResultShapeGraphic marker = ResultShapeGraphic.Create("img_HpMarker", _hpGauge,
        ResultShapeGraphic.ShapeType.TriangleUp, GaugeMarkerColor);
      _hpGaugeMarker = marker.rectTransform;
      // The marker sits under the track, which ends at 79; its X is set later by SetGaugeHp.
      SetTopLeft(_hpGaugeMarker, 0f, GaugeMarkerTop, GaugeMarkerWidth,
        GaugeMarkerHeight);
      _hpGauge.gameObject.SetActive(false);
    }

    private bool ApplyHpGauge(int hpPercent)
    {
      if (_hpGauge == null)
      {
        return false;
      }

      // Grade thresholds come from the club settings table, in hundredths of a percent.
      int[] thresholds = Singleton<ClubSettingTable>.Inst?.Setting?.MINOR_GRADE_DMG_PCT;
      if (hpPercent < 0 || thresholds == null || thresholds.Length == 0)
      {
        _gaugeThreshold = null;
        _hpGauge.gameObject.SetActive(false);
        return false;
      }

      _gaugeThreshold = thresholds;
      float barEnd = 551f;
      // The zone spans from the first threshold to the bar end; for example a threshold of 3000
      // starts it at 554 * 0.3 = 166.2 and makes it 551 - 166.2 = 384.8 wide.
      float unrankedStart = GaugeWidth * ThresholdRatio(thresholds[0]);
      _hpGaugeUnrankedZone.anchoredPosition = new Vector2(unrankedStart,
        _hpGaugeUnrankedZone.anchoredPosition.y);
      _hpGaugeUnrankedZone.sizeDelta = new Vector2(Mathf.Max(0f, barEnd - unrankedStart),
        _hpGaugeUnrankedZone.sizeDelta.y);

      EnsureGaugeMarks(thresholds.Length);
      float tickSpan = 550f;
      for (int i = 0; i < _hpGaugeTicks.Count; ++i)
      {
        bool active = i < thresholds.Length;
        _hpGaugeTicks[i].gameObject.SetActive(active);
        _hpGaugeLetters[i].gameObject.SetActive(active);
        if (!active)
        {
          continue;
        }

        // Tick i sits at 550 * ratio (at least 2 units in) and is labeled with rank i + 1. Its
        // label is 56 units wide and starts 25 units left of the tick.
        float x = tickSpan * ThresholdRatio(thresholds[i]);
        _hpGaugeTicks[i].anchoredPosition = new Vector2(Mathf.Max(2f, x), -GaugeTickTop);
        Text label = _hpGaugeLetters[i];
        label.rectTransform.anchoredPosition = new Vector2(x + GaugeLetterOffsetX, 0f);
        label.text = SocietiesBossDefine.RankName(i + 1);
      }

      // Clearing _hpShown makes the gauge redraw at the final percent without punches;
      // InsertNumberRun later redraws from 100 when the roll runs.
      _hpShown = -1;
      SetGaugeHp(Mathf.Clamp(hpPercent, 0, 100), false);
      _hpGauge.gameObject.SetActive(true);
      return true;
    }

    private void SetGaugeHp(int hpPercent, bool punch)
    {
      _hpShown = hpPercent;
      if (_hpGauge == null || _gaugeThreshold == null)
      {
        return;
      }

      // Fill width is 548 * ratio and the marker sits at 550 * ratio - 10; for example 40% gives a
      // fill of 219.2 and a marker at 210.
      float ratio = Mathf.Clamp01(hpPercent / 100f);
      const float TrackSpan = 550f;
      float fillMax = 551f - GaugeTrackInset;
      _hpGaugeFill.sizeDelta = new Vector2(fillMax * ratio, _hpGaugeFill.sizeDelta.y);
      if (_hpGaugeMarker != null)
      {
        _hpGaugeMarker.anchoredPosition = new Vector2(TrackSpan * ratio - 10f,
          _hpGaugeMarker.anchoredPosition.y);
      }

      // The flag array is resized only when the letter count changes; resizing resets every flag
      // to false.
      if (_letterPassed.Length != _hpGaugeLetters.Count)
      {
        _letterPassed = new bool[_hpGaugeLetters.Count];
      }

      // True only when the value being drawn equals the clamped final percent, i.e. at the end of
      // the roll or during the static draw.
      bool reachedCurrent = hpPercent == Mathf.Clamp(_hpPercent, 0, 100);
      for (int i = 0; i < _hpGaugeLetters.Count && i < _gaugeThreshold.Length; ++i)
      {
        // A grade is reached when HP percent * 100 is at or below its threshold, e.g. threshold
        // 3000 is reached at 30% or lower. Only the earned rank's letter turns orange, and only
        // once it is reached or the final value is drawn.
        bool reached = hpPercent * 100 <= _gaugeThreshold[i];
        bool earned = Rank == i + 1;
        Text letter = _hpGaugeLetters[i];
        letter.color = earned && (reached || reachedCurrent)
          ? GaugeLetterActiveColor : GaugeLetterColor;
        // Punches only on the first crossing; the static draw at the final value sets flags, the
        // roll's first frame at 100 clears them again, and the descent then punches each crossed
        // letter once. complete: true finishes an earlier punch before the new one starts.
        if (punch && reached && !_letterPassed[i])
        {
          letter.rectTransform.DOKill(complete: true);
          letter.rectTransform.DOPunchScale(Vector3.one * LetterPunchScale,
              LetterPunchDuration, vibrato: 6, elasticity: 0.5f)
            .SetLink(letter.gameObject);
        }
        _letterPassed[i] = reached;
      }
    }

    private void EnsureGaugeMarks(int count)
    {
      Font font = _txtUnreached != null ? _txtUnreached.font
        : _txtDetail != null ? _txtDetail.font : null;
      // Appends tick and label pairs until count exist; created labels get their text and position
      // from ApplyHpGauge.
      while (_hpGaugeTicks.Count < count)
      {
        int index = _hpGaugeTicks.Count;
        ResultShapeGraphic tick = CreateGaugeShape("img_HpTick" + index, GaugeTickColor,
          0f, 0f, GaugeTickTop, GaugeTickWidth, GaugeTickHeight);
        _hpGaugeTicks.Add(tick.rectTransform);

        RectTransform labelRect = CreateRect("txt_HpGrade" + index, _hpGauge);
        SetTopLeft(labelRect, 0f, 0f, GaugeLetterWidth, GaugeLetterHeight);
        Text label = labelRect.gameObject.AddComponent<Text>();
        label.font = font;
        label.fontSize = GaugeLetterFontSize;
        label.fontStyle = FontStyle.Normal;
        label.alignment = TextAnchor.MiddleCenter;
        label.horizontalOverflow = HorizontalWrapMode.Overflow;
        label.verticalOverflow = VerticalWrapMode.Overflow;
        label.raycastTarget = false;
        _hpGaugeLetters.Add(label);
      }
    }

    private static float ThresholdRatio(int threshold)
    {
      // Maps a threshold to a 0..1 fraction where 10000 is the full bar, clamping out-of-range
      // values.
      return Mathf.Clamp01(threshold / 10000f);
    }

    private ResultShapeGraphic CreateGaugeShape(string name, Color color, float radius,
      float x, float top, float width, float height)
    {
      ResultShapeGraphic graphic = ResultShapeGraphic.Create(name, _hpGauge,
        ResultShapeGraphic.ShapeType.RoundedRect, color, radius);
      SetTopLeft(graphic.rectTransform, x, top, width, height);
      return graphic;
    }

    private static RectTransform CreateRect(string name, Transform parent)
    {
      // The new object takes the parent's layer, and SetParent with false keeps its local values
      // rather than its world position.
      RectTransform rect = (RectTransform)new GameObject(name, typeof(RectTransform))
      {
        layer = parent.gameObject.layer
      }.transform;
      rect.SetParent(parent, false);
      return rect;
    }

    private static void SetTopLeft(RectTransform rect, float x, float top, float width, float height)
    {
      rect.anchorMin = rect.anchorMax = new Vector2(0f, 1f);
      rect.pivot = new Vector2(0f, 1f);
      rect.anchoredPosition = new Vector2(x, -top);
      rect.sizeDelta = new Vector2(width, height);
    }

    private void SetSpineTitleVisible(bool visible)
    {
      if (_spineTitle == null)
      {
        return;
      }

      // Only alpha changes; the Spine object stays active.
      Color color = _spineTitle.color;
      color.a = visible ? 1f : 0f;
      _spineTitle.color = color;
    }

    private static long GetSelfTotalDamage()
    {
      Player self = GetSelfResult();
      return self != null ? self.StatisticsTotalDmgAtkValue : -1;
    }

    private static long GetWeekBossDamage()
    {
      // Uses the damage from the finish table when present and not negative; otherwise falls back
      // to the player's own total, which is -1 when no row exists.
      long damage = GameData.Inst.TableFinishCDB?.Damage ?? -1;
      return damage >= 0 ? damage : GetSelfTotalDamage();
    }

    private static long GetBossHpLeft()
    {
      TableResult table = GameData.Inst.TableResultInfo;
      if (table?.Players == null)
      {
        return -1;
      }

      // The first row with a different account is treated as the boss, and its HP is used as the
      // HP left; negative HP becomes 0, and fractions are truncated by the cast.
      foreach (Player player in table.Players)
      {
        if (player.Account == GameData.Inst.UserPlayerData.Account)
        {
          continue;
        }

        return player.HP < 0f ? 0L : (long)player.HP;
      }
      return -1;
    }

    private static int GetSelfRank()
    {
      Player self = GetSelfResult();
      // Prefers the grade stored on the player's own result row; without one, the rank is derived
      // from the HP left and the max HP.
      if (self?.ClubDailyBoss != null)
      {
        return SocietiesBossDefine.RankOf(self.ClubDailyBoss.Grade);
      }

      return SocietiesBossDefine.GradeOf(GetBossHpLeft(), GetBossHpMax(), true);
    }

    private static long GetBossHpMax()
    {
      // Resolves day boss id to monster id to monster HP, returning 0 when any step is missing or
      // not positive.
      int dayBossId = (int)GameData.Inst.ClubDayBossID;
      if (dayBossId <= 0)
      {
        return 0L;
      }
      int monsterId = ClubDayBossTable.Inst?.FindByID(dayBossId)?.MONSTER_ID ?? 0;
      return monsterId > 0 ? MonsterTable.Inst?.FindDataByID(monsterId)?.MONSTER_HP ?? 0L : 0L;
    }

    private static void SetText(Text target, string value)
    {
      if (target == null)
      {
        return;
      }

      // Null is passed on as an empty string.
      LegacyTextWrap.SetText(target, value ?? string.Empty);
    }

    private static void SetActive(Component target, bool active)
    {
      if (target != null)
      {
        target.gameObject.SetActive(active);
      }
    }
  }
}
