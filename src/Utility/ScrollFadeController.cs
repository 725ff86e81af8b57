/*
 * Fades an item by its vertical distance to the nearer top or bottom edge of the viewport. ApplyTo
 * attaches or reuses the controller and a CanvasGroup on the target. LateUpdate sets the alpha
 * after layout has moved the item that frame.
 */
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// 捲動列表項目接近 Viewport 上下緣時淡出（CanvasGroup.alpha 依距離邊緣的遠近）。
    /// </summary>
    public class ScrollFadeController : MonoBehaviour
    {
        public float FadeDistance = 80f;

        private RectTransform _viewport;
        private CanvasGroup _group;
        private readonly Vector3[] _corners = new Vector3[4];

        public static ScrollFadeController ApplyTo(RectTransform viewport, Component target)
        {
            if (viewport == null || target == null) return null;
            var fade = target.GetComponent<ScrollFadeController>();
            if (fade == null) fade = target.gameObject.AddComponent<ScrollFadeController>();
            fade._viewport = viewport;
            fade._group = target.GetComponent<CanvasGroup>();
            if (fade._group == null) fade._group = target.gameObject.AddComponent<CanvasGroup>();
            return fade;
        }

        private void LateUpdate()
        {
            if (_viewport == null || _group == null) return;
            _viewport.GetWorldCorners(_corners);
            var y = transform.position.y;
            // Corners 0 and 1 are the bottom-left and top-left in world space. With FadeDistance
            // 80, an item 40 world units below the top gets alpha 0.5, and one outside the
            // viewport gets 0.
            var toEdge = Mathf.Min(_corners[1].y - y, y - _corners[0].y);
            _group.alpha = FadeDistance <= 0f ? 1f : Mathf.Clamp01(toEdge / FadeDistance);
        }
    }
}
