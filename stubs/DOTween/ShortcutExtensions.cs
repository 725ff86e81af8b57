// Stand-in for DOTween (DG.Tweening): the settings extensions (SetEase, SetLoops, SetLink, OnComplete ...) and
// the shortcut extensions the game calls on Transform, RectTransform, CanvasGroup and UI graphics
// (DOTween's ShortcutExtensions and DOTweenModuleUI).
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        /// <summary>
        /// The overshoot is ignored in this stub. DOTween uses it to shape the Back and Elastic
        /// eases.
        /// </summary>
        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween { t.ease = ease; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween => t.SetLoops(loops, LoopType.Restart);
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t.started) return t;
            t.loops = loops < 0 ? -1 : Math.Max(1, loops);
            t.loopType = loopType;
            return t;
        }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { if (!t.started) t.delay = delay; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.isIndependentUpdate = isIndependentUpdate; return t; }
        /// <summary>
        /// The update type is ignored, and every tween advances in the normal per-frame update.
        /// DOTween honours Late, Fixed and Manual.
        /// </summary>
        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween { t.isIndependentUpdate = isIndependentUpdate; return t; }
        public static T SetLink<T>(this T t, GameObject gameObject, LinkBehaviour behaviour = LinkBehaviour.KillOnDestroy) where T : Tween
        {
            t.link = gameObject;
            t.linkBehaviour = behaviour;
            return t;
        }
        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween { t.autoKill = autoKillOnCompletion; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
    }

    public static class ShortcutExtensions
    {
        static TweenerCore<T> Make<T>(object target, Func<T> getter, Action<T> setter, Func<T, float, T> eval, float duration)
            => new TweenerCore<T>(getter, setter, eval, duration).SetTarget(target);

        static TweenerCore<Vector3> V3(object target, Func<Vector3> getter, Action<Vector3> setter, Vector3 end, float duration)
            => Make(target, getter, setter, (s, e) => s + (end - s) * e, duration);

        static TweenerCore<Vector2> V2(object target, Func<Vector2> getter, Action<Vector2> setter, Vector2 end, float duration)
            => Make(target, getter, setter, (s, e) => s + (end - s) * e, duration);

        static TweenerCore<float> F(object target, Func<float> getter, Action<float> setter, float end, float duration)
            => Make(target, getter, setter, (s, e) => s + (end - s) * e, duration);

        internal static Color LerpColor(Color a, Color b, float t)
            => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);

        static float Shortest(float from, float to) => ((to - from) % 360f + 540f) % 360f - 180f;

        static Vector3 RotationDelta(Vector3 from, Vector3 to, RotateMode mode)
            => mode == RotateMode.Fast ? new Vector3(Shortest(from.x, to.x), Shortest(from.y, to.y), Shortest(from.z, to.z)) : to - from;

        // 震動、衝擊：來回擺盪並逐漸衰減，結束時回到起始值
        static float Wave(float p, int vibrato, bool fadeOut) => Mathf.Sin(p * Mathf.Max(1, vibrato) * Mathf.PI) * (fadeOut ? 1f - p : (p >= 1f ? 0f : 1f));

        #region Transform
        /// <summary>
        /// Snapping is ignored here, so values are never rounded. DOTween rounds them to whole
        /// numbers when snapping is true.
        /// </summary>
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => V3(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => F(target, () => target.localPosition.x, v => { var p = target.localPosition; p.x = v; target.localPosition = p; }, endValue, duration);
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => F(target, () => target.localPosition.y, v => { var p = target.localPosition; p.y = v; target.localPosition = p; }, endValue, duration);
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => V3(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            // Only Fast takes the shortest angle per axis. Every other mode moves straight to the
            // end angles, whereas DOTween adds the end value as a relative rotation for
            // WorldAxisAdd and LocalAxisAdd.
            return Make(target, () => target.localEulerAngles, v => target.localEulerAngles = v,
                (s, e) => s + RotationDelta(s, endValue, mode) * e, duration);
        }

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
            => Make(target, () => target.localScale, v => target.localScale = v, (s, e) => s + punch * Wave(e, vibrato, true), duration).SetEase(Ease.Linear);

        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
            => target.DOShakePosition(duration, new Vector3(strength, strength, 0f), vibrato, randomness, snapping, fadeOut);
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
            => Make(target, () => target.localPosition, v => target.localPosition = v, (s, e) => s + strength * Wave(e, vibrato * 2, fadeOut), duration).SetEase(Ease.Linear);
        public static Tweener DOShakeRotation(this Transform target, float duration, float strength = 90f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
            => target.DOShakeRotation(duration, new Vector3(strength, strength, strength), vibrato, randomness, fadeOut);
        public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
            => Make(target, () => target.localEulerAngles, v => target.localEulerAngles = v, (s, e) => s + strength * Wave(e, vibrato * 2, fadeOut), duration).SetEase(Ease.Linear);
        public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
            => target.DOShakeScale(duration, new Vector3(strength, strength, strength), vibrato, randomness, fadeOut);
        public static Tweener DOShakeScale(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
            => Make(target, () => target.localScale, v => target.localScale = v, (s, e) => s + strength * Wave(e, vibrato * 2, fadeOut), duration).SetEase(Ease.Linear);
        #endregion

        #region RectTransform / UI
        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => V2(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration);
        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
            => F(target, () => target.anchoredPosition.x, v => target.anchoredPosition = new Vector2(v, target.anchoredPosition.y), endValue, duration);
        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
            => F(target, () => target.anchoredPosition.y, v => target.anchoredPosition = new Vector2(target.anchoredPosition.x, v), endValue, duration);

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
            => F(target, () => target.alpha, v => target.alpha = v, endValue, duration);
        public static Tweener DOFade(this Graphic target, float endValue, float duration)
            => F(target, () => target.color.a, v => { var c = target.color; c.a = v; target.color = c; }, endValue, duration);
        #endregion

        #region 以目標操作
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
        public static int DOPlay(this Component target) => DOTween.Play(target);
        public static int DOPause(this Component target) => DOTween.Pause(target);
        #endregion
    }
}
