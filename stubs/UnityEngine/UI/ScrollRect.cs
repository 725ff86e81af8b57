// Stand-in for UnityEngine.UI ScrollRect, Mask, RectMask2D, CanvasScaler, GraphicRaycaster and UnityEngine.CanvasGroup.
// ScrollRect keeps its normalized position and moves its content by it (content pivot at the top-left assumed).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;
        [SerializeField] private bool m_IgnoreParentGroups;

        /// <summary>
        /// Values are only stored here, whereas Unity fades child graphics by alpha and lets
        /// blocksRaycasts stop raycasts.
        /// </summary>
        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
        public bool ignoreParentGroups { get => m_IgnoreParentGroups; set => m_IgnoreParentGroups = value; }
    }
}

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] private float m_Elasticity = 0.1f;
        [SerializeField] private float m_ScrollSensitivity = 1f;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        private Vector2 _normalized = new Vector2(0f, 1f);

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        public MovementType movementType { get => m_MovementType; set => m_MovementType = value; }
        public float elasticity { get => m_Elasticity; set => m_Elasticity = value; }
        public float scrollSensitivity { get => m_ScrollSensitivity; set => m_ScrollSensitivity = value; }
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public Vector2 velocity { get; set; }
        public RectTransform viewRect => m_Viewport != null ? m_Viewport : transform as RectTransform;

        public float horizontalNormalizedPosition { get => _normalized.x; set => SetNormalized(new Vector2(value, _normalized.y)); }
        public float verticalNormalizedPosition { get => _normalized.y; set => SetNormalized(new Vector2(_normalized.x, value)); }

        // 內容超出視窗的部分依正規化位置移動；0 = 左/下，1 = 右/上
        private void SetNormalized(Vector2 value)
        {
            if (m_MovementType == MovementType.Clamped) value = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y));
            if (value == _normalized) return;
            _normalized = value;
            if (m_Content != null && viewRect != null)
            {
                float hiddenX = Mathf.Max(0f, m_Content.rect.width - viewRect.rect.width);
                float hiddenY = Mathf.Max(0f, m_Content.rect.height - viewRect.rect.height);
                var p = m_Content.anchoredPosition;
                if (m_Horizontal) p.x = -value.x * hiddenX;
                if (m_Vertical) p.y = (1f - value.y) * hiddenY;
                m_Content.anchoredPosition = p;
            }
            m_OnValueChanged.Invoke(_normalized);
        }

        public virtual void StopMovement() => velocity = Vector2.zero;
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) => velocity = Vector2.zero;
        /// <summary>
        /// Dragging and the scroll wheel do nothing here, unlike Unity, which moves the content
        /// from them with inertia and elastic bounds. Here only the normalized position setters
        /// move it.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
        public virtual void OnScroll(PointerEventData data) { }
    }

    /// <summary>
    /// Mask and RectMask2D only store their settings and, unlike Unity, clip nothing.
    /// </summary>
    public class Mask : UIBehaviour
    {
        [SerializeField] private bool m_ShowMaskGraphic = true;
        public bool showMaskGraphic { get => m_ShowMaskGraphic; set => m_ShowMaskGraphic = value; }
        public RectTransform rectTransform => transform as RectTransform;
        public Graphic graphic => GetComponent<Graphic>();
    }

    public class RectMask2D : UIBehaviour
    {
        [SerializeField] private Vector4 m_Padding;
        [SerializeField] private Vector2Int m_Softness;
        public Vector4 padding { get => m_Padding; set => m_Padding = value; }
        public Vector2Int softness { get => m_Softness; set => m_Softness = value; }
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }

        /// <summary>
        /// These fields are only stored, so no scale factor is applied to the canvas, unlike
        /// Unity's CanvasScaler.
        /// </summary>
        public ScaleMode uiScaleMode = ScaleMode.ConstantPixelSize;
        public float referencePixelsPerUnit = 100f;
        public float scaleFactor = 1f;
        public Vector2 referenceResolution = new Vector2(800f, 600f);
        public ScreenMatchMode screenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        public float matchWidthOrHeight;
    }

    /// <summary>
    /// Adds nothing to its base, whereas Unity's GraphicRaycaster hit-tests the canvas graphics
    /// under the pointer.
    /// </summary>
    public class GraphicRaycaster : BaseRaycaster
    {
    }
}
