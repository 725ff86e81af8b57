/*
 * Runs one skill-upgrade presentation at a time. Begin validates an UpgradeSession, resets any
 * earlier run and shows the panels. Each accepted TryPresent writes the texts and adds experience
 * to the bar's timeline. It also schedules a settle time that Update checks each frame before
 * raising Settled. CancelVisuals returns to Idle, and TryPresent rejects every result while the
 * view is Idle. SetSourceFrom should be called after Begin, because Begin resets the card to its
 * home position.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace ESP.SkillUpgradeV24
{
    /// <summary>
    /// 技能升級演出（v24）：Begin 開一段演出，TryPresent 逐筆播放升級結果。
    /// 第一筆走主面板（Main），演出中再來的結果走快速面板（Rapid）；每筆播完發 Settled。
    /// 所有時間用 unscaled 時間，timeScale 為 0 也會播完。
    /// </summary>
    public sealed class SkillUpgradeV24View : MonoBehaviour
    {
        /// <summary>
        /// Begin enters Main; an accepted result after the first switches to Rapid; CancelVisuals
        /// returns to Idle.
        /// </summary>
        public enum PresentationMode
        {
            Idle,
            Main,
            Rapid,
        }

        [Serializable]
        public sealed class MainPanel
        {
            public GameObject root;
            public SkillUpgradeGraphic graphic;
            public Text title;
            public Text level;
            public Text effect;
            public Text description;
        }

        [Serializable]
        public sealed class ExperienceBar
        {
            public GameObject root;
            public Image fill;
            public Text level;
            /// <summary>
            /// Begin replaces this with a timeline built from the session; until then it is empty
            /// and reports level 0 and a full bar.
            /// </summary>
            [NonSerialized] public ExperienceTimeline state = new ExperienceTimeline();
        }

        /// <summary>
        /// Delay from an accepted result to Settled: MAIN_SEC for the first result of a session,
        /// RAPID_SEC for later ones. FLY_SEC is the duration of the card's flight back home.
        /// </summary>
        private const float MAIN_SEC = 1.6f;
        private const float RAPID_SEC = 0.6f;
        private const float FLY_SEC = 0.35f;

        public GameObject content;
        public Text characterName;
        public MainPanel main;
        public GameObject rapid;
        public SkillUpgradeGraphic rapidCard;
        public Text rapidLevel;
        public Text rapidDescription;
        public ExperienceBar experienceBar;

        /// <summary>
        /// RefreshExperience shows the bar only while this is true, the view is not Idle and the
        /// current time is before experienceHideAt.
        /// </summary>
        [NonSerialized] public bool showExperience = true;
        // 到這個 unscaled 時間後隱藏經驗條；+∞ 表示不隱藏
        [NonSerialized] public float experienceHideAt = float.PositiveInfinity;

        /// <summary>
        /// Raised from Update once per scheduled settle. A result accepted before the previous
        /// settle time moves that time forward, so two quick results produce a single Settled.
        /// </summary>
        public event Action Settled;

        /// <summary>Awake 後（部件已就位）才可演出</summary>
        public bool Ready { get; private set; }

        public PresentationMode Mode { get; private set; }

        /// <summary>
        /// Request ids accepted in the current session. An empty set means the next accepted result
        /// is the first one and goes to the main panel.
        /// </summary>
        private readonly HashSet<string> _requests = new HashSet<string>();
        private UpgradeSession _session;
        /// <summary>
        /// The level the next result must start from; it begins at the session's skillLevel and
        /// advances to each accepted toLevel.
        /// </summary>
        private int _level;
        private float _settleAt = float.PositiveInfinity;
        /// <summary>
        /// The card's anchored position captured in Awake; it is the target of the fly tween and
        /// the position CancelVisuals restores.
        /// </summary>
        private Vector2 _cardHome;

        /// <summary>
        /// The Ready guard lets Begin call Awake directly. This makes sure _cardHome is captured
        /// even if Unity has not yet run Awake on this object.
        /// </summary>
        private void Awake()
        {
            if (Ready)
            {
                return;
            }

            Ready = true;
            if (main != null && main.graphic != null)
            {
                _cardHome = main.graphic.rectTransform.anchoredPosition;
            }
            SetActive(content, false);
        }

        /// <summary>開始一段演出；session 不合法時丟 ArgumentException</summary>
        public void Begin(UpgradeSession session)
        {
            // All checks run before any state changes, so a rejected session leaves the current
            // presentation untouched.
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }
            if (session.experienceLevels == null || session.experienceLevels.Length == 0)
            {
                throw new ArgumentException("experienceLevels is empty", nameof(session));
            }
            if (session.skillLevel < 1 || session.skillLevel > session.maxSkillLevel)
            {
                throw new ArgumentException($"skillLevel {session.skillLevel} out of 1..{session.maxSkillLevel}", nameof(session));
            }
            if (session.icon == null)
            {
                throw new ArgumentException("icon is null", nameof(session));
            }

            Awake();
            // Clears any earlier session, request ids and pending settle, and puts the card back
            // home before the new session is set up.
            CancelVisuals();
            _session = session;
            _level = session.skillLevel;
            Mode = PresentationMode.Main;
            SetActive(content, true);
            SetActive(rapid, false);
            SetText(characterName, session.characterName);
            if (main != null)
            {
                SetActive(main.root, true);
                SetText(main.title, $"{session.skillName} [{session.rarity}]");
                SetText(main.level, $"Lv.{session.skillLevel}");
                SetText(main.effect, string.Empty);
                SetText(main.description, string.Empty);
                SetIcon(main.graphic, session);
            }
            SetIcon(rapidCard, session);
            if (experienceBar != null)
            {
                // Each session gets its own timeline, so pulses and queued fill time from an
                // earlier session do not carry over.
                experienceBar.state = new ExperienceTimeline(session.experienceLevels, session.characterXp);
            }
            RefreshExperience();
        }

        /// <summary>卡片從來源格子的位置飛到主面板</summary>
        public void SetSourceFrom(RectTransform source)
        {
            RectTransform card = main != null && main.graphic != null ? main.graphic.rectTransform : null;
            RectTransform space = card != null ? card.parent as RectTransform : null;
            if (source == null || space == null)
            {
                return;
            }

            // Converts the centre of the source rect to world space and then into the card
            // parent's local space, placing the card over the source. The first TryPresent tweens
            // it back home.
            card.anchoredPosition = space.InverseTransformPoint(source.TransformPoint(source.rect.center));
        }

        /// <summary>播放一筆結果；不接續目前演出時拒絕並給原因</summary>
        public bool TryPresent(UpgradeResult result, out string reason)
        {
            // Checks run in this order and the first failure becomes the reason. Example: session
            // at Lv.3, max 5. A result from 3 to 5 is accepted. A later result from 4 then gets
            // "level 4 does not follow 5", and a repeated requestId is reported before the level
            // checks.
            reason = _session == null || Mode == PresentationMode.Idle ? "no session"
                : result == null ? "no result"
                : result.skillId != _session.skillId ? $"skill {result.skillId} is not {_session.skillId}"
                : _requests.Contains(result.requestId) ? $"duplicate request {result.requestId}"
                : result.fromLevel != _level ? $"level {result.fromLevel} does not follow {_level}"
                : result.toLevel <= result.fromLevel || result.toLevel > _session.maxSkillLevel ? $"level {result.toLevel} out of {result.fromLevel + 1}..{_session.maxSkillLevel}"
                : null;
            if (reason != null)
            {
                return false;
            }

            // 第一筆走主面板，之後的走快速面板
            bool first = _requests.Count == 0;
            _requests.Add(result.requestId);
            _level = result.toLevel;
            Mode = first ? PresentationMode.Main : PresentationMode.Rapid;
            string levelText = $"Lv.{result.fromLevel} → Lv.{result.toLevel}";
            // Trim removes the leading space when effectLabel is empty or null.
            string effect = string.IsNullOrEmpty(result.effectDelta)
                ? $"{result.effectLabel} {result.effectBefore} → {result.effectAfter}"
                : $"{result.effectLabel} {result.effectBefore} → {result.effectAfter} ({result.effectDelta})";
            if (main != null)
            {
                SetText(main.level, levelText);
                SetText(main.effect, effect.Trim());
                SetText(main.description, result.descriptionRichText);
                if (first && main.graphic != null)
                {
                    // Kills any running tween on the card before starting the flight home.
                    // SetUpdate(true) runs the flight on unscaled time.
                    main.graphic.rectTransform.DOKill();
                    main.graphic.rectTransform.DOAnchorPos(_cardHome, FLY_SEC).SetUpdate(true);
                }
            }
            if (!first)
            {
                SetActive(rapid, true);
                SetText(rapidLevel, levelText);
                SetText(rapidDescription, result.descriptionRichText);
            }

            // Negative gains are clamped to zero. The ?. only guards a missing experienceBar
            // object.
            experienceBar?.state.Add(Mathf.Max(0, result.experienceGain), Time.unscaledTime);
            RefreshExperience();
            // Overwrites any pending settle time, which is why results arriving close together
            // produce only one Settled.
            _settleAt = Time.unscaledTime + (first ? MAIN_SEC : RAPID_SEC);
            return true;
        }

        /// <summary>結束演出並收起畫面（不發 Settled）</summary>
        public void CancelVisuals()
        {
            // Clears the pending settle, so Settled does not fire for a presentation that was
            // cancelled.
            Mode = PresentationMode.Idle;
            _session = null;
            _requests.Clear();
            _settleAt = float.PositiveInfinity;
            if (main != null && main.graphic != null)
            {
                main.graphic.rectTransform.DOKill();
                main.graphic.rectTransform.anchoredPosition = _cardHome;
            }
            SetActive(content, false);
        }

        private void Update()
        {
            // While Idle, neither the experience bar nor Settled is updated.
            if (Mode == PresentationMode.Idle)
            {
                return;
            }

            RefreshExperience();
            if (Time.unscaledTime >= _settleAt)
            {
                // Reset before invoking, so the event fires once. A handler that calls TryPresent
                // can then schedule the next settle without it being overwritten.
                _settleAt = float.PositiveInfinity;
                Settled?.Invoke();
            }
        }

        private void RefreshExperience()
        {
            if (experienceBar == null)
            {
                return;
            }

            // A finite experienceHideAt hides the bar once unscaled time reaches it, even while a
            // presentation is still running.
            SetActive(experienceBar.root, Mode != PresentationMode.Idle && showExperience && Time.unscaledTime < experienceHideAt);
            if (experienceBar.fill != null)
            {
                experienceBar.fill.fillAmount = experienceBar.state.Fill;
            }
            SetText(experienceBar.level, $"Lv.{experienceBar.state.Level}");
        }

        private static void SetIcon(SkillUpgradeGraphic graphic, UpgradeSession session)
        {
            if (graphic == null)
            {
                return;
            }

            graphic.icon = session.icon;
            graphic.iconUV = session.iconUv;
            graphic.iconClip = session.iconClip;
        }

        private static void SetText(Text text, string value)
        {
            if (text != null)
            {
                text.text = value ?? string.Empty;
            }
        }

        private static void SetActive(GameObject go, bool active)
        {
            // Skips SetActive when the state already matches, so repeated per-frame refreshes do
            // not toggle the object.
            if (go != null && go.activeSelf != active)
            {
                go.SetActive(active);
            }
        }
    }
}
