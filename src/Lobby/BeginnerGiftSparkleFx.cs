/*
 * Builds one child Image per entry of a static table in Awake: Flights for StarFlight, Sparks for
 * RewardTwinkle. Each frame it recomputes every child's position, size, rotation, scale and alpha
 * from unscaled time alone. Every entry carries its own phase offset, so items cycle out of step
 * without any stored per-item state. Positions are measured from this rect's top-left corner and
 * follow its current size. Work stops while any ancestor CanvasGroup found in Awake has alpha at
 * or below zero.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Lobby
{
    // Sparkle decorations for the beginner gift popup.
    // Two kinds:
    //  - starFlight : falling stars with rotation.
    //  - rewardTwinkle : brief sparkles placed at percentages of this node's rect.
    // Effects are procedurally animated in Update() - purely decorative, never blocks raycasts.
    [RequireComponent(typeof(RectTransform))]
    public class BeginnerGiftSparkleFx : MonoBehaviour
    {
        public enum FxType { StarFlight = 0, RewardTwinkle = 1 }

        /// <summary>
        /// Multiplies Flight Dx and Dy into pixels at full progress; Dx -27 moves a star 291.6
        /// pixels along x.
        /// </summary>
        private const float Cqw = 10.8f;
        /// <summary>
        /// Slow flights use SlowPeriod, fast flights use FastPeriod and sparks use TwinklePeriod,
        /// all in seconds of unscaled time.
        /// </summary>
        private const float SlowPeriod = 12.9f;
        private const float FastPeriod = 4.3f;
        private const float TwinklePeriod = 2.6f;

        /// <summary>
        /// Delay shifts the phase in seconds, and a negative delay advances it. FadeIn, Hold and
        /// End are fractions of the cycle; after End the star stays invisible until the cycle
        /// wraps.
        /// </summary>
        private struct Flight
        {
            public float Dx, Dy, Size, Angle, Delay, FadeIn, Hold, End;
            public bool Outline, Slow;

            public Flight(float dx, float dy, float size, float angle,
                          float delay, bool outline, bool slow, float fadeIn,
                          float hold, float end)
            {
                Dx = dx; Dy = dy; Size = size; Angle = angle;
                Delay = delay; Outline = outline; Slow = slow;
                FadeIn = fadeIn; Hold = hold; End = end;
            }
        }

        [SerializeField] private FxType _type;
        [SerializeField] private Sprite _starFill;
        [SerializeField] private Sprite _starOutline;
        [SerializeField] private Sprite _sparkle;

        // Y anchor of the falling-star origin (fraction of the rect height).
        [SerializeField] private float _flightTop = 0.68f;
        /// <summary>
        /// Used instead of _flightTop as the origin height for slow flights.
        /// </summary>
        [SerializeField] private float _slowTop = 0.8f;

        // 9 decorative flights + 14 reward sparkles (container-relative percentages).
        private static readonly Flight[] Flights =
        {
            new Flight(-27, -13, 235, -20, -12.541667f, true,  true, 0.1339535f, 0.6027907f, 0.8372093f),
            new Flight( 26, -12, 270,  18, -8.241667f,  false, true, 0.14883721f, 0.66976744f, 0.9302326f),
            new Flight(-18, -11, 190,  25, -3.9416666f, true,  true, 0.11658915f, 0.52465117f, 0.72868216f),
            new Flight(-28, -10,  83, -28, -4.3f,       true, false, 0.12697674f, 0.6893023f, 0.90697676f),
            new Flight( 27,  -9.5f, 67, 24, -3.5833333f, false, false, 0.12046512f, 0.6539535f, 0.8604651f),
            new Flight(-22, -11,  47, 31, -2.8666666f,  false, false, 0.11069767f, 0.6009302f, 0.7906977f),
            new Flight( 24,  -8, 102, -24, -2.15f,      true, false, 0.14f, 0.76f, 1f),
            new Flight(-26,  -8,  39, -20, -1.4333333f, false, false, 0.10093023f, 0.547907f, 0.7209302f),
            new Flight( 28, -10.5f, 55 ,30, -0.71666664f, false, false, 0.1172093f, 0.63627905f, 0.8372093f),
        };

        /// <summary>
        /// Each spark stores x and y as percentages of the rect, z as its size in pixels and w as
        /// its phase offset in seconds.
        /// </summary>
        private static readonly Vector4[] Sparks =
        {
            new Vector4(  8, 14,     52,   0),
            new Vector4( 91, 14,     50,  -1.1f),
            new Vector4(  4, 40,     48,  -2.3f),
            new Vector4( 28, 42,     56,  -0.7f),
            new Vector4( 47, 85,     58,  -1.8f),
            new Vector4( 75, 52,     48,  -2.9f),
            new Vector4( 95, 85,     54,  -0.35f),
            new Vector4( 19, 91,     46,  -2.6f),
            new Vector4( 51, 30,     44,  -1.5f),
            new Vector4(  8, 76,     60,  -0.9f),
            new Vector4( 72, 90,     49,  -2f),
            new Vector4( 94, 54,     58,  -0.4f),
            new Vector4( 34, 69,     44,  -2.4f),
            new Vector4( 61, 62,     52,  -1.3f),
        };

        // Keyframes: time, alpha, scale, angle (degrees).
        private static readonly Vector4[] TwinkleKeys =
        {
            new Vector4(0,    0,    0.12f, -12),
            new Vector4(0.33f, 0,   0.12f, -12),
            new Vector4(0.44f, 1,   1f,     0),
            new Vector4(0.53f, 0.82f, 0.7f,  5),
            new Vector4(0.66f, 0.3f,  0.35f, 10),
            new Vector4(0.76f, 0,   0.1f,   14),
            new Vector4(1f,    0,   0.12f, -12),
        };

        /// <summary>
        /// Parallel lists indexed like Flights or Sparks, filled once in Awake.
        /// </summary>
        private readonly List<RectTransform> _items = new List<RectTransform>();
        private readonly List<Image> _images = new List<Image>();
        private RectTransform _rect;
        /// <summary>
        /// Ancestor CanvasGroups found in Awake, inactive ones included; a later reparent is not
        /// reflected here.
        /// </summary>
        private CanvasGroup[] _parentGroups;

        /// <summary>
        /// Children are anchored at this rect's top-left corner with centered pivots, so
        /// ApplyFlight and ApplyTwinkle place each center at (x, -y) from that corner. Outlined
        /// flights get the outline sprite and the others the fill sprite; all sparks share one
        /// sprite.
        /// </summary>
        private void Awake()
        {
            _rect = (RectTransform)transform;
            _parentGroups = GetComponentsInParent<CanvasGroup>(true);

            var count = _type == FxType.StarFlight ? Flights.Length : Sparks.Length;
            for (var i = 0; i < count; i++)
            {
                var sprite = _type == FxType.StarFlight
                    ? (Flights[i].Outline ? _starOutline : _starFill)
                    : _sparkle;

                var go = new GameObject("fx_" + i, typeof(RectTransform), typeof(Image));
                go.layer = gameObject.layer;

                var rect = (RectTransform)go.transform;
                rect.SetParent(transform, false);
                rect.anchorMin = rect.anchorMax = new Vector2(0, 1);
                rect.pivot = new Vector2(0.5f, 0.5f);

                var img = go.GetComponent<Image>();
                img.sprite = sprite;
                img.raycastTarget = false;

                _items.Add(rect);
                _images.Add(img);
            }

            // Seed initial state so the first rendered frame is already placed.
            Tick();
        }

        /// <summary>
        /// Every pose is a function of time, so resuming after a pause jumps to the current phase
        /// rather than continuing where it stopped.
        /// </summary>
        private void Update()
        {
            // Pause work while an ancestor popup is invisible.
            for (var i = 0; i < _parentGroups.Length; i++)
            {
                if (_parentGroups[i] != null && _parentGroups[i].alpha <= 0f)
                {
                    return;
                }
            }
            Tick();
        }

        /// <summary>
        /// Uses unscaled time, so the effect keeps moving while Time.timeScale is 0.
        /// </summary>
        private void Tick()
        {
            var now = Time.unscaledTime;
            var box = _rect.rect.size;

            if (_type == FxType.StarFlight)
            {
                for (var i = 0; i < _items.Count; i++)
                {
                    ApplyFlight(i, Flights[i], now, box);
                }
            }
            else
            {
                for (var i = 0; i < _items.Count; i++)
                {
                    ApplyTwinkle(i, Sparks[i], now, box);
                }
            }
        }

        /// <summary>
        /// Example with a 1080-wide rect, flight 0 at progress 0.5: x = 540 + (-27 * 10.8 * 0.5) =
        /// 394.2. y adds half the size to the top anchor, plus a fromScale share of the size that
        /// shrinks to zero as progress reaches 1, plus Dy scaled by progress.
        /// </summary>
        private void ApplyFlight(int index, Flight f, float now, Vector2 box)
        {
            // c is the fraction of the current cycle, from 0 up to but not including 1.
            var c = Cycle(now - f.Delay, f.Slow ? SlowPeriod : FastPeriod);

            var fromScale = f.Slow ? 0.15f : 0.12f;
            var fromAngle = f.Slow ? -8f : 0f;
            var startScale = f.Slow ? 0.82f : 0.48f;
            var endScale = f.Slow ? 1.08f : 1.05f;
            // Alpha levels: slow stars peak at 0.28 opacity, fast ones at 0.62. Needs
            // FadeIn < Hold < End, or a segment divides by zero.
            var peakAlpha = f.Slow ? 0.28f : 0.62f;
            var holdAlpha = f.Slow ? 0.32f : 0.68f;

            // progress: eased position along the keyed motion. Linear for the slow
            // keyframes, ease-out for the fast flights.
            var progress = c >= f.End ? 1f : Ease(c / f.End, f.Slow);

            // alpha: a 3-segment ramp (fade in, hold, fade out).
            float alpha;
            // Example for flight 3 (fast; FadeIn 0.127, Hold 0.689, End 0.907): at c = 0.4, alpha
            // eases from 0.62 toward 0.68. From c = 0.907 until the wrap it is 0.
            if (c >= f.End)
            {
                alpha = 0f;
            }
            else if (c < f.FadeIn)
            {
                alpha = Mathf.Lerp(0f, peakAlpha, Ease(c / f.FadeIn, f.Slow));
            }
            else if (c < f.Hold)
            {
                alpha = Mathf.Lerp(peakAlpha, holdAlpha, Ease((c - f.FadeIn) / (f.Hold - f.FadeIn), f.Slow));
            }
            else
            {
                alpha = Mathf.Lerp(holdAlpha, 0f, Ease((c - f.Hold) / (f.End - f.Hold), f.Slow));
            }

            var x = box.x * 0.5f + f.Dx * Cqw * progress;
            var y = box.y * (f.Slow ? _slowTop : _flightTop)
                  + f.Size * (0.5f + fromScale * (1 - progress))
                  + f.Dy * Cqw * progress;

            var rect = _items[index];
            rect.sizeDelta = new Vector2(f.Size, f.Size);
            rect.anchoredPosition = new Vector2(x, -y);
            // Negated because a positive z rotation in Unity turns counterclockwise. The tilt runs
            // from fromAngle to Angle as progress grows.
            rect.localEulerAngles = new Vector3(0, 0, -Mathf.Lerp(fromAngle, f.Angle, progress));
            var s = Mathf.Lerp(startScale, endScale, progress);
            rect.localScale = new Vector3(s, s, 1);

            SetAlpha(index, alpha);
        }

        /// <summary>
        /// Example at c = 0.5: the loop stops at i = 2, so keys 0.44 and 0.53 bound the segment and
        /// span is about 0.67. Alpha eases from 1 toward 0.82, scale from 1 toward 0.7 and angle
        /// from 0 toward 5.
        /// </summary>
        private void ApplyTwinkle(int index, Vector4 spark, float now, Vector2 box)
        {
            var c = Cycle(now - spark.w, TwinklePeriod);

            // Find the surrounding keyframe pair.
            var i = 0;
            // Stops at Length - 2, so b is always a real key even when c is near 1.
            while (i < TwinkleKeys.Length - 2 && c >= TwinkleKeys[i + 1].x)
            {
                i++;
            }
            var a = TwinkleKeys[i];
            var b = TwinkleKeys[i + 1];
            var span = Mathf.InverseLerp(a.x, b.x, c);
            var alpha = Mathf.Lerp(a.y, b.y, EaseInOut(span));
            var scale = Mathf.Lerp(a.z, b.z, EaseInOut(span));
            var angle = Mathf.Lerp(a.w, b.w, EaseInOut(span));

            var size = spark.z;
            var rect = _items[index];
            rect.sizeDelta = new Vector2(size, size);
            // The percentage places the sprite's top-left corner, and half the size is added
            // because the pivot is centered. Example: spark (8, 14, 52) in a 1000 x 600 rect is
            // centered at (106, -110).
            rect.anchoredPosition = new Vector2(
                box.x * spark.x / 100f + size * 0.5f,
                -(box.y * spark.y / 100f + size * 0.5f));
            rect.localEulerAngles = new Vector3(0, 0, -angle);
            rect.localScale = new Vector3(scale, scale, 1);

            SetAlpha(index, alpha);
        }

        /// <summary>
        /// Skips the write when alpha is unchanged within float tolerance. Each write resets the
        /// color to white, replacing any tint.
        /// </summary>
        private void SetAlpha(int index, float alpha)
        {
            var img = _images[index];
            if (Mathf.Approximately(img.color.a, alpha))
            {
                return;
            }
            img.color = new Color(1, 1, 1, alpha);
        }

        // Normalized (0..1) position within a repeating period.
        private static float Cycle(float time, float period)
        {
            // Mathf.Repeat also wraps negative times: time -1 with period 4.3 gives 3.3 / 4.3,
            // about 0.77.
            return Mathf.Repeat(time, period) / period;
        }

        // CSS cubic-bezier-like ease for the flight motion, or linear when requested.
        private static float Ease(float t, bool linear)
        {
            // With linear true (slow flights), t is only clamped. Otherwise the control points
            // (0.22, 0.5) and (0.5, 1) give a fast start that flattens toward 1.
            return linear ? Mathf.Clamp01(t) : CubicBezier(0.22f, 0.5f, 0.5f, 1f, t);
        }

        /// <summary>
        /// Control points (0.42, 0) and (0.58, 1) give a symmetric ease-in-out: slow at both ends
        /// and 0.5 at t = 0.5.
        /// </summary>
        private static float EaseInOut(float t)
        {
            return CubicBezier(0.42f, 0f, 0.58f, 1f, t);
        }

        // Solve CSS cubic-bezier(x1,y1,x2,y2) at linear x with a fixed number of bisection steps.
        private static float CubicBezier(float x1, float y1, float x2, float y2, float x)
        {
            // Input is clamped, so out-of-range spans give 0 or 1. Twenty halvings narrow u to
            // about one millionth, which relies on x1 and x2 lying in 0..1 so the x curve only
            // rises.
            x = Mathf.Clamp01(x);
            var lo = 0f;
            var hi = 1f;
            var u = x;
            for (var i = 0; i < 20; i++)
            {
                u = (lo + hi) * 0.5f;
                if (Bezier(x1, x2, u) < x)
                {
                    lo = u;
                }
                else
                {
                    hi = u;
                }
            }
            return Bezier(y1, y2, u);
        }

        /// <summary>
        /// One axis of a cubic with ends fixed at 0 and 1, where p1 and p2 are the inner control
        /// values. It serves both the x solve and the final y.
        /// </summary>
        private static float Bezier(float p1, float p2, float t)
        {
            var inv = 1f - t;
            return 3f * inv * inv * t * p1 + 3f * inv * t * t * p2 + t * t * t;
        }
    }
}
