// Stand-in for UnityEngine.UI auto layout: LayoutElement, the layout groups, ContentSizeFitter,
// LayoutRebuilder and LayoutUtility, with Unity's size rule (min/preferred/flexible by priority).
// Sizes are computed on demand; a rebuild sets sizes and positions top-down, widths before heights.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }

    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    public interface ILayoutGroup : ILayoutController { }
    public interface ILayoutSelfController : ILayoutController { }
    public interface ILayoutIgnorer { bool ignoreLayout { get; } }

    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        public virtual bool ignoreLayout { get; set; }
        public virtual float minWidth { get; set; } = -1f;
        public virtual float minHeight { get; set; } = -1f;
        public virtual float preferredWidth { get; set; } = -1f;
        public virtual float preferredHeight { get; set; } = -1f;
        public virtual float flexibleWidth { get; set; } = -1f;
        public virtual float flexibleHeight { get; set; } = -1f;
        public virtual int layoutPriority { get; set; } = 1;
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        /// <summary>
        /// Setting a size property here marks nothing for rebuild, and only enabling does, unlike
        /// Unity, whose LayoutElement setters mark the layout dirty.
        /// </summary>
        protected override void OnEnable() { if (transform is RectTransform rt) LayoutRebuilder.MarkLayoutForRebuild(rt); }
    }

    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        public RectOffset padding { get => m_Padding; set { m_Padding = value; SetDirty(); } }
        protected RectTransform rectTransform => transform as RectTransform;

        // 參與排版的子節點：active 且未設 ignoreLayout
        protected List<RectTransform> rectChildren
        {
            get
            {
                var list = new List<RectTransform>();
                for (int i = 0; i < transform.childCount; i++)
                {
                    if (!(transform.GetChild(i) is RectTransform rt) || !rt.gameObject.activeInHierarchy) continue;
                    bool ignore = false;
                    foreach (var ig in rt.GetComponents<ILayoutIgnorer>()) ignore |= ig is Behaviour b ? b.isActiveAndEnabled && ig.ignoreLayout : ig.ignoreLayout;
                    if (!ignore) list.Add(rt);
                }
                return list;
            }
        }

        // 回傳 (min, preferred, flexible)
        protected abstract Vector3 CalcAlongAxis(int axis);
        protected abstract void SetChildrenAlongAxis(int axis);

        /// <summary>
        /// Empty here: group sizes are recomputed from the children on every property read, whereas
        /// Unity computes and caches them in these calls during a rebuild.
        /// </summary>
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => CalcAlongAxis(0).x;
        public virtual float preferredWidth => CalcAlongAxis(0).y;
        public virtual float flexibleWidth => CalcAlongAxis(0).z;
        public virtual float minHeight => CalcAlongAxis(1).x;
        public virtual float preferredHeight => CalcAlongAxis(1).y;
        public virtual float flexibleHeight => CalcAlongAxis(1).z;
        public virtual int layoutPriority => 0;
        public virtual void SetLayoutHorizontal() => SetChildrenAlongAxis(0);
        public virtual void SetLayoutVertical() => SetChildrenAlongAxis(1);

        protected static float AxisOf(Vector2 v, int axis) => axis == 0 ? v.x : v.y;
        protected float PaddingOf(int axis) => axis == 0 ? m_Padding.horizontal : m_Padding.vertical;

        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            float surplus = AxisOf(rectTransform.rect.size, axis) - PaddingOf(axis) - requiredSpaceWithoutPadding;
            float fraction = axis == 0 ? ((int)m_ChildAlignment % 3) * 0.5f : ((int)m_ChildAlignment / 3) * 0.5f;
            return (axis == 0 ? m_Padding.left : m_Padding.top) + surplus * fraction;
        }

        // 錨點移到父層左/上邊，再設位置與大小（同 SetInsetAndSizeFromParentEdge）
        protected static void SetChildAlongAxis(RectTransform rect, int axis, float pos, float? size = null)
        {
            if (rect == null) return;
            float s = size ?? AxisOf(rect.sizeDelta, axis);
            Vector2 amin = rect.anchorMin, amax = rect.anchorMax, sd = rect.sizeDelta, ap = rect.anchoredPosition;
            if (axis == 0) { amin.x = amax.x = 0f; sd.x = s; ap.x = pos + s * rect.pivot.x; }
            else { amin.y = amax.y = 1f; sd.y = s; ap.y = -pos - s * (1f - rect.pivot.y); }
            rect.anchorMin = amin; rect.anchorMax = amax; rect.sizeDelta = sd; rect.anchoredPosition = ap;
        }

        protected void SetDirty() { if (rectTransform != null) LayoutRebuilder.MarkLayoutForRebuild(rectTransform); }
        /// <summary>
        /// A group is marked dirty here only on enable, on child changes and on property sets.
        /// Unity also marks it on disable and when its rect size changes.
        /// </summary>
        protected override void OnEnable() => SetDirty();
        protected virtual void OnTransformChildrenChanged() => SetDirty();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true;
        [SerializeField] protected bool m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true;
        [SerializeField] protected bool m_ChildControlHeight = true;

        public float spacing { get => m_Spacing; set { m_Spacing = value; SetDirty(); } }
        public bool childForceExpandWidth { get => m_ChildForceExpandWidth; set { m_ChildForceExpandWidth = value; SetDirty(); } }
        public bool childForceExpandHeight { get => m_ChildForceExpandHeight; set { m_ChildForceExpandHeight = value; SetDirty(); } }
        public bool childControlWidth { get => m_ChildControlWidth; set { m_ChildControlWidth = value; SetDirty(); } }
        public bool childControlHeight { get => m_ChildControlHeight; set { m_ChildControlHeight = value; SetDirty(); } }

        protected abstract bool isVertical { get; }

        /// <summary>
        /// Child scale is ignored. Unity's horizontal and vertical groups have childScaleWidth and
        /// childScaleHeight options that multiply child sizes and positions by localScale, and this
        /// stub has none.
        /// </summary>
        private Vector3 ChildSizes(RectTransform child, int axis)
        {
            bool control = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            bool expand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            float min, pref, flex;
            if (control) { min = LayoutUtility.GetMinSize(child, axis); pref = LayoutUtility.GetPreferredSize(child, axis); flex = LayoutUtility.GetFlexibleSize(child, axis); }
            else { min = pref = AxisOf(child.sizeDelta, axis); flex = 0f; }
            if (expand) flex = Mathf.Max(flex, 1f);
            return new Vector3(min, pref, flex);
        }

        protected override Vector3 CalcAlongAxis(int axis)
        {
            float pad = PaddingOf(axis), totalMin = pad, totalPref = pad, totalFlex = 0f;
            bool across = isVertical ^ (axis == 1);
            var children = rectChildren;
            foreach (var child in children)
            {
                var s = ChildSizes(child, axis);
                if (across) { totalMin = Mathf.Max(s.x + pad, totalMin); totalPref = Mathf.Max(s.y + pad, totalPref); totalFlex = Mathf.Max(s.z, totalFlex); }
                else { totalMin += s.x + m_Spacing; totalPref += s.y + m_Spacing; totalFlex += s.z; }
            }
            if (!across && children.Count > 0) { totalMin -= m_Spacing; totalPref -= m_Spacing; }
            return new Vector3(totalMin, Mathf.Max(totalMin, totalPref), totalFlex);
        }

        protected override void SetChildrenAlongAxis(int axis)
        {
            float size = AxisOf(rectTransform.rect.size, axis);
            bool control = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            float fraction = axis == 0 ? ((int)m_ChildAlignment % 3) * 0.5f : ((int)m_ChildAlignment / 3) * 0.5f;
            var children = rectChildren;
            if (isVertical ^ (axis == 1))
            {
                float inner = size - PaddingOf(axis);
                foreach (var child in children)
                {
                    var s = ChildSizes(child, axis);
                    float req = control ? Mathf.Clamp(inner, s.x, s.z > 0f ? size : s.y) : AxisOf(child.sizeDelta, axis);
                    SetChildAlongAxis(child, axis, GetStartOffset(axis, req), control ? req : (float?)null);
                }
                return;
            }
            var total = CalcAlongAxis(axis);
            float pos = axis == 0 ? m_Padding.left : m_Padding.top, flexMul = 0f, surplus = size - total.y;
            if (surplus > 0f)
            {
                if (total.z == 0f) pos = GetStartOffset(axis, total.y - PaddingOf(axis));
                else flexMul = surplus / total.z;
            }
            float lerp = total.x == total.y ? 0f : Mathf.Clamp01((size - total.x) / (total.y - total.x));
            foreach (var child in children)
            {
                var s = ChildSizes(child, axis);
                float childSize = Mathf.Lerp(s.x, s.y, lerp) + s.z * flexMul;
                if (control) SetChildAlongAxis(child, axis, pos, childSize);
                else SetChildAlongAxis(child, axis, pos + (childSize - AxisOf(child.sizeDelta, axis)) * fraction);
                pos += childSize + m_Spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override bool isVertical => false;
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override bool isVertical => true;
    }

    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        [SerializeField] protected FitMode m_HorizontalFit;
        [SerializeField] protected FitMode m_VerticalFit;
        public FitMode horizontalFit { get => m_HorizontalFit; set { m_HorizontalFit = value; SetDirty(); } }
        public FitMode verticalFit { get => m_VerticalFit; set { m_VerticalFit = value; SetDirty(); } }

        private void Fit(int axis)
        {
            var mode = axis == 0 ? m_HorizontalFit : m_VerticalFit;
            var rt = transform as RectTransform;
            if (mode == FitMode.Unconstrained || rt == null) return;
            LayoutRebuilder.SetSizeWithCurrentAnchors(rt, axis, mode == FitMode.MinSize ? LayoutUtility.GetMinSize(rt, axis) : LayoutUtility.GetPreferredSize(rt, axis));
        }

        public virtual void SetLayoutHorizontal() => Fit(0);
        public virtual void SetLayoutVertical() => Fit(1);
        protected void SetDirty() { if (transform is RectTransform rt) LayoutRebuilder.MarkLayoutForRebuild(rt); }
        /// <summary>
        /// Re-fitting is requested only on enable and on fit-mode sets, whereas Unity's fitter also
        /// marks itself on disable and when its rect size changes.
        /// </summary>
        protected override void OnEnable() => SetDirty();
    }

    public static class LayoutRebuilder
    {
        private static readonly List<RectTransform> Pending = new List<RectTransform>();

        static LayoutRebuilder() { EngineHost.BeforeRender += FlushPending; }

        // 立即重建：先整棵樹的寬，再整棵樹的高
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null || !layoutRoot.gameObject.activeInHierarchy) return;
            // Only the set phase runs. Unity first calls CalculateLayoutInputHorizontal bottom-up
            // before setting widths, and likewise for heights; here sizes come from the getters
            // instead.
            SetAxis(layoutRoot, 0);
            SetAxis(layoutRoot, 1);
        }

        private static void SetAxis(RectTransform rt, int axis)
        {
            // 同 Unity：自身控制（ContentSizeFitter）先於版面群組
            foreach (var self in Controllers(rt, true)) if (axis == 0) self.SetLayoutHorizontal(); else self.SetLayoutVertical();
            foreach (var group in Controllers(rt, false)) if (axis == 0) group.SetLayoutHorizontal(); else group.SetLayoutVertical();
            // Descends into every active child, whereas Unity stops descending at a rect with no
            // enabled layout controller, since deeper controllers form their own rebuild roots.
            for (int i = 0; i < rt.childCount; i++)
                if (rt.GetChild(i) is RectTransform child && child.gameObject.activeInHierarchy) SetAxis(child, axis);
        }

        private static List<ILayoutController> Controllers(Transform t, bool self)
        {
            var list = new List<ILayoutController>();
            foreach (var c in t.GetComponents<ILayoutController>())
                if ((c is ILayoutSelfController) == self && (!(c is Behaviour b) || b.isActiveAndEnabled)) list.Add(c);
            return list;
        }

        // 往上找到版面根（父層有版面群組就一路往上），留到畫面更新前重建
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            if (rect == null) return;
            var root = rect;
            for (var p = rect.parent as RectTransform; p != null && Controllers(p, false).Count > 0; p = p.parent as RectTransform) root = p;
            // The rect is queued even when neither it nor any parent has a layout controller,
            // whereas Unity queues nothing in that case.
            if (!Pending.Contains(root)) Pending.Add(root);
        }

        internal static void FlushPending()
        {
            var list = Pending.ToArray();
            Pending.Clear();
            foreach (var rt in list) if (rt != null) ForceRebuildLayoutImmediate(rt);
        }

        internal static void SetSizeWithCurrentAnchors(RectTransform rt, int axis, float size)
        {
            var parent = rt.parent as RectTransform;
            float parentSize = parent != null ? (axis == 0 ? parent.rect.width : parent.rect.height) : 0f;
            var sd = rt.sizeDelta;
            if (axis == 0) sd.x = size - parentSize * (rt.anchorMax.x - rt.anchorMin.x);
            else sd.y = size - parentSize * (rt.anchorMax.y - rt.anchorMin.y);
            rt.sizeDelta = sd;
        }
    }

    public static class LayoutUtility
    {
        public static float GetMinSize(RectTransform rect, int axis) => axis == 0 ? GetMinWidth(rect) : GetMinHeight(rect);
        public static float GetPreferredSize(RectTransform rect, int axis) => axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect);
        public static float GetFlexibleSize(RectTransform rect, int axis) => axis == 0 ? GetFlexibleWidth(rect) : GetFlexibleHeight(rect);
        public static float GetMinWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.minWidth, 0f);
        public static float GetMinHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.minHeight, 0f);
        public static float GetPreferredWidth(RectTransform rect) => Mathf.Max(GetMinWidth(rect), GetLayoutProperty(rect, e => e.preferredWidth, 0f));
        public static float GetPreferredHeight(RectTransform rect) => Mathf.Max(GetMinHeight(rect), GetLayoutProperty(rect, e => e.preferredHeight, 0f));
        public static float GetFlexibleWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.flexibleWidth, 0f);
        public static float GetFlexibleHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.flexibleHeight, 0f);

        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue)
            => GetLayoutProperty(rect, property, defaultValue, out _);

        // 最高優先序、值 >= 0 的元件勝出；同優先序取最大
        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue, out ILayoutElement source)
        {
            source = null;
            if (rect == null) return 0f;
            float value = defaultValue;
            int maxPriority = int.MinValue;
            foreach (var e in rect.GetComponents<ILayoutElement>())
            {
                if (e is Behaviour b && !b.isActiveAndEnabled) continue;
                int priority = e.layoutPriority;
                if (priority < maxPriority) continue;
                float prop = property(e);
                if (prop < 0f) continue;
                if (priority > maxPriority) { value = prop; maxPriority = priority; source = e; }
                else if (prop > value) { value = prop; source = e; }
            }
            return value;
        }
    }
}
