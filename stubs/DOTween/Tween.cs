// Stand-in for DOTween (DG.Tweening): Tween, Tweener, Sequence, DOTween, DOVirtual and the easings. Tweens
// interpolate every frame on the engine's player loop (EngineHost.Update) with scaled or unscaled time.
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce, Flash, InFlash, OutFlash, InOutFlash
    }

    public enum LoopType { Restart, Yoyo, Incremental }
    public enum UpdateType { Normal, Late, Fixed, Manual }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }
    public enum LinkBehaviour
    {
        PauseOnDisable, PauseOnDisablePlayOnEnable, PauseOnDisableRestartOnEnable, PlayOnEnable, RestartOnEnable,
        KillOnDisable, KillOnDestroy, CompleteOnDisable, CompleteAndKillOnDisable, RewindOnDisable, RewindAndKillOnDisable
    }

    public abstract class Tween
    {
        public TweenCallback onComplete, onKill, onStart;
        public float timeScale = 1f;
        public object target;
        public bool isIndependentUpdate;

        internal float duration, delay, elapsedDelay, elapsed;
        internal int loops = 1, curLoop;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool active = true, isPlaying = true, autoKill = true, started, isSequenced, isComplete;
        internal GameObject link;
        internal LinkBehaviour linkBehaviour;

        protected Tween() { DOTween.Add(this); }

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * Math.Max(1, loops);

        /// <summary>套用去掉延遲後經過的 elapsed 秒（含迴圈）。</summary>
        internal void Render(float time)
        {
            if (!started)
            {
                started = true;
                DOTween.Fire(onStart);
            }
            int loop = 0;
            float local = 0f;
            if (duration > 0f)
            {
                loop = (int)(time / duration);
                local = time - loop * duration;
                if (loops >= 0 && loop >= Math.Max(1, loops))
                {
                    loop = Math.Max(1, loops) - 1;
                    local = duration;
                }
            }
            // 跨過迴圈邊界時先把上一圈走完
            while (curLoop < loop)
            {
                ApplyTime(LoopLocal(curLoop, duration));
                curLoop++;
                OnNewLoop();
            }
            ApplyTime(LoopLocal(loop, local));
        }

        /// <summary>
        /// Incremental loops replay like Restart in this stub. DOTween instead adds the whole
        /// change again on each new loop.
        /// </summary>
        float LoopLocal(int loop, float t) => loopType == LoopType.Yoyo && loop % 2 == 1 ? duration - t : t;

        void ApplyTime(float t) => Apply(DOTween.Evaluate(ease, duration > 0f ? Mathf.Clamp01(t / duration) : 1f));

        /// <summary>依緩動後的進度 (0..1，可超出) 設定數值。</summary>
        internal abstract void Apply(float eased);

        internal virtual void OnNewLoop() { }

        internal virtual void ResetLoops()
        {
            curLoop = 0;
            isComplete = false;
        }

        /// <summary>根 tween 每個 frame 前進 dt 秒。</summary>
        internal void Advance(float dt)
        {
            if (elapsedDelay < delay)
            {
                elapsedDelay += dt;
                if (elapsedDelay < delay) return;
                dt = elapsedDelay - delay;
                elapsedDelay = delay;
            }
            elapsed += dt;
            Render(elapsed);
            if (active && elapsed >= FullDuration) Finish();
        }

        void Finish()
        {
            isComplete = true;
            isPlaying = false;
            DOTween.Fire(onComplete);
            if (autoKill) Kill();
        }

        public void Kill(bool complete = false)
        {
            if (!active) return;
            if (complete && !isComplete && !float.IsInfinity(FullDuration))
            {
                elapsedDelay = delay;
                elapsed = FullDuration;
                Render(elapsed);
                isComplete = true;
                DOTween.Fire(onComplete);
            }
            active = false;
            isPlaying = false;
            OnKilled();
            DOTween.Fire(onKill);
        }

        internal virtual void OnKilled() { }

        public void Complete() => Complete(false);

        public void Complete(bool withCallbacks)
        {
            if (!active || isComplete || float.IsInfinity(FullDuration)) return;
            elapsedDelay = delay;
            elapsed = FullDuration;
            Render(elapsed);
            Finish();
        }

        public Tween Play()
        {
            if (active && !isPlaying && !isComplete)
                isPlaying = true;
            return this;
        }

        public Tween Pause()
        {
            isPlaying = false;
            return this;
        }


        public void Restart(bool includeDelay = true, float changeDelayTo = -1f)
        {
            if (!active) return;
            if (changeDelayTo >= 0f) delay = changeDelayTo;
            Rewind(includeDelay);
            isPlaying = true;
        }

        public void Rewind(bool includeDelay = true)
        {
            if (!active) return;
            if (includeDelay) elapsedDelay = 0f;
            elapsed = 0f;
            ResetLoops();
            if (started) Render(0f);
            isPlaying = false;
        }

        public bool IsActive() => active;
        public bool IsPlaying() => active && isPlaying;
        public bool IsComplete() => active && isComplete;
        public float Duration(bool includeLoops = true) => includeLoops ? FullDuration : duration;
        public float Elapsed(bool includeLoops = true) => includeLoops || duration <= 0f ? elapsed : elapsed - curLoop * duration;
    }

    public abstract class Tweener : Tween
    {
    }

    public class Sequence : Tween
    {
        class Item
        {
            public float at;
            public Tween tween;
            public TweenCallback callback;
            public bool done;
        }

        readonly List<Item> items = new List<Item>();
        float lastInsert;

        internal Sequence() { }

        public Sequence Append(Tween t) => Insert(duration, t);
        public Sequence Join(Tween t) => Insert(lastInsert, t);

        public Sequence Insert(float atPosition, Tween t)
        {
            if (t == null || !t.active || t.isSequenced) return this;
            DOTween.Remove(t);
            atPosition += t.delay;
            t.delay = t.elapsedDelay = 0f;
            t.isSequenced = true;
            t.autoKill = false;
            if (t.loops < 0) t.loops = 1;
            lastInsert = atPosition;
            items.Add(new Item { at = atPosition, tween = t });
            duration = Math.Max(duration, atPosition + t.FullDuration);
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            duration += interval;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback) => InsertCallback(duration, callback);

        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            items.Add(new Item { at = atPosition, callback = callback });
            duration = Math.Max(duration, atPosition);
            return this;
        }

        internal override void Apply(float eased)
        {
            float time = eased * duration;
            foreach (var item in items)
            {
                if (item.done || time < item.at) continue;
                if (item.callback != null)
                {
                    item.done = true;
                    DOTween.Fire(item.callback);
                    continue;
                }
                if (!item.tween.active) continue;
                float local = Math.Min(time - item.at, item.tween.FullDuration);
                item.tween.Render(local);
                if (local >= item.tween.FullDuration)
                {
                    item.done = true;
                    item.tween.isComplete = true;
                    DOTween.Fire(item.tween.onComplete);
                }
            }
        }

        internal override void OnNewLoop()
        {
            foreach (var item in items)
            {
                item.done = false;
                item.tween?.ResetLoops();
            }
        }

        internal override void ResetLoops()
        {
            base.ResetLoops();
            OnNewLoop();
        }

        internal override void OnKilled()
        {
            foreach (var item in items) item.tween?.Kill();
        }
    }

    /// <summary>一般數值 tween：第一次套用時記下起始值，之後以 eval(起始值, 進度) 設定。</summary>
    public class TweenerCore<T> : Tweener
    {
        readonly Func<T> getter;
        readonly Action<T> setter;
        readonly Func<T, float, T> eval;
        T startValue;
        bool captured;

        internal TweenerCore(Func<T> getter, Action<T> setter, Func<T, float, T> eval, float duration)
        {
            this.getter = getter;
            this.setter = setter;
            this.eval = eval;
            this.duration = Math.Max(0f, duration);
        }

        internal override void Apply(float eased)
        {
            if (!captured)
            {
                captured = true;
                startValue = getter();
            }
            setter(eval(startValue, eased));
        }
    }

    public static class DOTween
    {
        public static float timeScale = 1f;
        public static Ease defaultEaseType = Ease.OutQuad;

        static readonly List<Tween> tweens = new List<Tween>();
        static bool hooked;

        internal static void Add(Tween t)
        {
            t.ease = t is Sequence ? Ease.Linear : defaultEaseType;
            tweens.Add(t);
            if (hooked) return;
            hooked = true;
            PlayerLoopRunner.Add(() =>
            {
                Update();
                return false;
            });
        }

        internal static void Remove(Tween t) => tweens.Remove(t);

        static void Update()
        {
            foreach (var t in tweens.ToArray())
            {
                if (!t.active) continue;
                // 目標或連結物件被銷毀時 kill
                if ((t.target is UnityEngine.Object o && o == null) || (!ReferenceEquals(t.link, null) && t.link == null))
                {
                    t.Kill();
                    continue;
                }
                // Only the kill behaviours and the three pause behaviours are acted on while the
                // link is inactive. The pause behaviours hold the tween, but nothing replays or
                // restarts it on enable. CompleteOnDisable, RewindOnDisable,
                // RewindAndKillOnDisable, PlayOnEnable and RestartOnEnable keep running as if
                // unlinked, unlike DOTween.
                if (!ReferenceEquals(t.link, null) && !t.link.activeInHierarchy)
                {
                    if (t.linkBehaviour == LinkBehaviour.KillOnDisable || t.linkBehaviour == LinkBehaviour.CompleteAndKillOnDisable)
                    {
                        t.Kill(t.linkBehaviour == LinkBehaviour.CompleteAndKillOnDisable);
                        continue;
                    }
                    if (t.linkBehaviour <= LinkBehaviour.PauseOnDisableRestartOnEnable) continue;
                }
                if (!t.isPlaying) continue;
                t.Advance((t.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime) * t.timeScale * timeScale);
            }
            tweens.RemoveAll(t => !t.active);
        }

        internal static void Fire(TweenCallback callback)
        {
            if (callback == null) return;
            try { callback(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        public static Sequence Sequence() => new Sequence();

        public static TweenerCore<T> To<T>(Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
            => new TweenerCore<T>(getter, setter, (s, e) => lerp(s, endValue, e), duration);
        public static TweenerCore<float> To(Core.DOGetter<float> getter, Core.DOSetter<float> setter, float endValue, float duration)
            => new TweenerCore<float>(() => getter(), v => setter(v), (s, e) => s + (endValue - s) * e, duration);
        public static TweenerCore<int> To(Core.DOGetter<int> getter, Core.DOSetter<int> setter, int endValue, float duration)
            => new TweenerCore<int>(() => getter(), v => setter(v), (s, e) => (int)Math.Round(s + (endValue - s) * e), duration);
        public static TweenerCore<Vector2> To(Core.DOGetter<Vector2> getter, Core.DOSetter<Vector2> setter, Vector2 endValue, float duration)
            => new TweenerCore<Vector2>(() => getter(), v => setter(v), (s, e) => s + (endValue - s) * e, duration);
        public static TweenerCore<Vector3> To(Core.DOGetter<Vector3> getter, Core.DOSetter<Vector3> setter, Vector3 endValue, float duration)
            => new TweenerCore<Vector3>(() => getter(), v => setter(v), (s, e) => s + (endValue - s) * e, duration);
        public static TweenerCore<Color> To(Core.DOGetter<Color> getter, Core.DOSetter<Color> setter, Color endValue, float duration)
            => new TweenerCore<Color>(() => getter(), v => setter(v), (s, e) => ShortcutExtensions.LerpColor(s, endValue, e), duration);

        /// <summary>kill 目標或 id 為 targetOrId 的根 tween，回傳數量。</summary>
        public static int Kill(object targetOrId, bool complete = false) => Each(targetOrId, t => t.Kill(complete));
        public static int Play(object targetOrId) => Each(targetOrId, t => t.Play());
        public static int Pause(object targetOrId) => Each(targetOrId, t => t.Pause());

        static bool Match(Tween t, object targetOrId) => targetOrId == null || Equals(t.target, targetOrId);

        static int Each(object targetOrId, Action<Tween> action)
        {
            int n = 0;
            foreach (var t in tweens.ToArray())
            {
                if (!t.active || !Match(t, targetOrId)) continue;
                action(t);
                n++;
            }
            return n;
        }

        /// <summary>緩動公式；未實作的走 OutQuad。</summary>
        internal static float Evaluate(Ease ease, float p)
        {
            const float s = 1.70158f, s2 = s * 1.525f;
            switch (ease)
            {
                case Ease.Linear: return p;
                case Ease.InSine: return 1f - Mathf.Cos(p * Mathf.PI / 2f);
                case Ease.OutSine: return Mathf.Sin(p * Mathf.PI / 2f);
                case Ease.InOutSine: return -(Mathf.Cos(Mathf.PI * p) - 1f) / 2f;
                case Ease.InQuad: return p * p;
                case Ease.InOutQuad: return p < 0.5f ? 2f * p * p : 1f - 2f * (1f - p) * (1f - p);
                case Ease.InCubic: return p * p * p;
                case Ease.OutCubic: return 1f - (1f - p) * (1f - p) * (1f - p);
                case Ease.InOutCubic: return p < 0.5f ? 4f * p * p * p : 1f - 4f * (1f - p) * (1f - p) * (1f - p);
                case Ease.InExpo: return p <= 0f ? 0f : Mathf.Pow(2f, 10f * p - 10f);
                case Ease.OutExpo: return p >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * p);
                case Ease.InOutExpo:
                    if (p <= 0f || p >= 1f) return p;
                    return p < 0.5f ? Mathf.Pow(2f, 20f * p - 10f) / 2f : (2f - Mathf.Pow(2f, -20f * p + 10f)) / 2f;
                case Ease.InBack: return p * p * ((s + 1f) * p - s);
                case Ease.OutBack: return 1f + (p - 1f) * (p - 1f) * ((s + 1f) * (p - 1f) + s);
                case Ease.InOutBack:
                    return p < 0.5f ? 2f * p * 2f * p * ((s2 + 1f) * 2f * p - s2) / 2f
                        : ((2f * p - 2f) * (2f * p - 2f) * ((s2 + 1f) * (2f * p - 2f) + s2) + 2f) / 2f;
                case Ease.InElastic: return p <= 0f || p >= 1f ? p : -Mathf.Pow(2f, 10f * p - 10f) * Mathf.Sin((p * 10f - 10.75f) * 2f * Mathf.PI / 3f);
                case Ease.OutElastic: return p <= 0f || p >= 1f ? p : Mathf.Pow(2f, -10f * p) * Mathf.Sin((p * 10f - 0.75f) * 2f * Mathf.PI / 3f) + 1f;
                case Ease.InOutElastic: return p < 0.5f ? Evaluate(Ease.InElastic, 2f * p) / 2f : 0.5f + Evaluate(Ease.OutElastic, 2f * p - 1f) / 2f;
                case Ease.OutBounce: return Bounce(p);
                case Ease.InBounce: return 1f - Bounce(1f - p);
                case Ease.InOutBounce: return p < 0.5f ? (1f - Bounce(1f - 2f * p)) / 2f : (1f + Bounce(2f * p - 1f)) / 2f;
                // Quart, Quint, Circ and all Flash eases fall through to this OutQuad curve.
                // DOTween has its own formula for each of them.
                default: return 1f - (1f - p) * (1f - p);
            }
        }

        static float Bounce(float p)
        {
            const float n = 7.5625f, d = 2.75f;
            if (p < 1f / d) return n * p * p;
            if (p < 2f / d) return n * (p -= 1.5f / d) * p + 0.75f;
            if (p < 2.5f / d) return n * (p -= 2.25f / d) * p + 0.9375f;
            return n * (p -= 2.625f / d) * p + 0.984375f;
        }
    }

    public static class DOVirtual
    {
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
        {
            return new TweenerCore<float>(() => from, v => onVirtualUpdate?.Invoke(v), (s, e) => s + (to - s) * e, duration);
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening.Plugins.Options
{
    public struct VectorOptions { }
}
