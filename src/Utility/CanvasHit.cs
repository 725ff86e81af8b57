using DG.Tweening;
using QUAMEDOR;
using UnityEngine;
using Utility.Event;
using Utility.Other;

namespace Utility
{
    /// <summary>
    /// One static instance is reused; Trigger only sets Type before sending it.
    /// </summary>
    public struct HitEvent
    {
        public HitEventType Type;

        private static HitEvent _event;

        public static void Trigger(HitEventType type)
        {
            _event.Type = type;
            EventMGR.SendNotify(_event);
        }
    }

    /// <summary>
    /// Handles the display and behavior of hit canvas in the game
    /// </summary>
    public class CanvasHit : BaseUIController, IEventListener<HitEvent>, IEventListener<TimeScaleEvent>,
        IEventListener<GameEvent>
    {
        private const string CANVAS_GROUP_KEY = "Flash";
        private const string ANIM_HIT_1 = "hit1";
        private const string ANIM_HIT_2 = "hit2";
        private const float FLASH_DURATION = 0.5f;
        private const int HIT_ANIM_INDEX_MIN = 1;
        /// <summary>
        /// Random.Range with ints excludes the max, so the roll is 1 or 2. The default branch
        /// covers later changes to the range.
        /// </summary>
        private const int HIT_ANIM_INDEX_MAX_EXCLUSIVE = 3;
        
        private CanvasGroup _canvasGroup;
        
        #region IEventListener

        /// <summary>
        /// Handles time scale events for damage feedback display
        /// </summary>
        /// <param name="events">Time scale event data containing type information</param>
        /// <remarks>
        /// Resumes the flash tweens when the time scale is updated or restored,
        /// and pauses them when the time scale is stopped
        /// </remarks>
        public void OnEventTrigger(TimeScaleEvent events)
        {
            switch (events.Type)
            {
                case TimeScaleEventType.UpdateTimeScale:
                    // DOPlay and DOPause act on tweens targeting _canvasGroup. This reaches the
                    // flash only because OnFlashing calls SetTarget on the sequence.
                    _canvasGroup.DOPlay();
                    break;

                case TimeScaleEventType.StopTimeScale:
                    // StopTimeScale still resumes the flash when it carries a positive scale; it
                    // pauses only at zero or below.
                    if (events.TimeScale > 0)
                    {
                        _canvasGroup.DOPlay();
                    }
                    else
                    {
                        _canvasGroup.DOPause();
                    }

                    break;
            }
        }

        /// <summary>
        /// Handles hit events for damage feedback display
        /// </summary>
        /// <param name="events">Hit event data containing type information</param>
        /// <remarks>
        /// Shows the canvas, plays a hit animation and flashes the screen on a hit,
        /// or stops the flash and hides the canvas on reset
        /// </remarks>
        public void OnEventTrigger(HitEvent events)
        {
            switch (events.Type)
            {
                case HitEventType.Flashing:
                    // The canvas is shown before the flash so the fade-in is visible from its
                    // first frame.
                    ShowCanvas();
                    PlayHitSpineAnimation();
                    OnFlashing();
                    break;
                case HitEventType.ResetFlashing:
                    ResetFlashing();
                    break;
            }
        }

        public void OnEventTrigger(GameEvent events)
        {
            switch (events.Type)
            {
                case GameEventType.TableInit:
                case GameEventType.TableResult:
                    // Leftover flash is cleared at table start and at the result, so neither
                    // begins with a half-faded overlay.
                    ResetFlashing();
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region Initialize - UI, Component, Event
        
        protected override void InitializeUI()
        {
            base.InitializeUI();

            _canvasGroup = Utilities.Select(RootTransformCache, transform, CANVAS_GROUP_KEY).GetComponent<CanvasGroup>();
        }
        
        protected override void RegisterEvent()
        {
            base.RegisterEvent();
            
            EventMGR.Subscribe<HitEvent>(this);
            EventMGR.Subscribe<TimeScaleEvent>(this);
            EventMGR.Subscribe<GameEvent>(this);
        }

        protected override void UnregisterEvent()
        {
            base.UnregisterEvent();
            EventMGR.UnSubscribe<HitEvent>(this);
            EventMGR.UnSubscribe<TimeScaleEvent>(this);
            EventMGR.UnSubscribe<GameEvent>(this);
        }

        protected override void InitializeData()
        {
            base.InitializeData();
            // The canvas starts hidden until the first hit.
            HideCanvas();
        }
        
        /// <summary>
        /// Performs a damage flash effect by sequentially fading the canvas in and out
        /// </summary>
        /// <remarks>
        /// Kills any existing tweens to prevent conflicts, resets the alpha to ensure clean state,
        /// and creates a flashing effect that fades the canvas in to full opacity and then back out to zero.
        /// The effect is linked to the game object's lifecycle to prevent memory leaks.
        /// </remarks>
        private void OnFlashing()
        {
            // Killing first keeps two sequences from fighting over alpha on back-to-back hits.
            // Each hit then restarts from fully transparent.
            _canvasGroup.DOKill();
            _canvasGroup.alpha = 0f;
            
            Sequence flashSequence = DOTween.Sequence();
            // The total is 1 s: 0.5 s fading in, then 0.5 s fading out. SetLink kills the sequence
            // when this GameObject is destroyed.
            flashSequence.Append(_canvasGroup.DOFade(1f, FLASH_DURATION))
                .Append(_canvasGroup.DOFade(0f, FLASH_DURATION))
                .SetTarget(_canvasGroup)
                .SetLink(gameObject);

        }

        private void ResetFlashing()
        {
            _canvasGroup.DOKill();
            _canvasGroup.alpha = 0f;
            // After a normal flash the canvas stays active at alpha 0. Only this path hides it.
            HideCanvas();
        }

        private void PlayHitSpineAnimation()
        {
            int hitAnimIndex = Random.Range(HIT_ANIM_INDEX_MIN, HIT_ANIM_INDEX_MAX_EXCLUSIVE);

            switch (hitAnimIndex)
            {
                case 1:
                    SkillSpineEvent.Trigger(SkillSpineEventType.Hit, ANIM_HIT_1);
                    break;
                case 2:
                    SkillSpineEvent.Trigger(SkillSpineEventType.Hit, ANIM_HIT_2);
                    break;
                default:
                    SkillSpineEvent.Trigger(SkillSpineEventType.Hit, ANIM_HIT_1);
                    break;
            }
        }

        #endregion
    }
}
