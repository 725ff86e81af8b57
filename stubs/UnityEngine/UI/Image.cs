// Stand-in for UnityEngine.UI.Image: it keeps its sprite and settings and builds a quad.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic, ILayoutElement
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Type m_Type;
        [SerializeField] private bool m_PreserveAspect;
        [SerializeField] private bool m_FillCenter = true;
        [SerializeField] private FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] private float m_FillAmount = 1f;
        [SerializeField] private float m_PixelsPerUnitMultiplier = 1f;
        private Sprite _overrideSprite;

        public Sprite sprite { get => m_Sprite; set { if (ReferenceEquals(m_Sprite, value)) return; m_Sprite = value; SetAllDirty(); } }
        public Sprite overrideSprite { get => _overrideSprite != null ? _overrideSprite : sprite; set { _overrideSprite = value; SetAllDirty(); } }
        public Type type { get => m_Type; set { m_Type = value; SetVerticesDirty(); } }
        public bool preserveAspect { get => m_PreserveAspect; set { m_PreserveAspect = value; SetVerticesDirty(); } }
        public bool fillCenter { get => m_FillCenter; set { m_FillCenter = value; SetVerticesDirty(); } }
        public FillMethod fillMethod { get => m_FillMethod; set { m_FillMethod = value; SetVerticesDirty(); } }
        public float fillAmount { get => m_FillAmount; set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); } }
        public float pixelsPerUnitMultiplier { get => m_PixelsPerUnitMultiplier; set => m_PixelsPerUnitMultiplier = Mathf.Max(0.01f, value); }
        /// <summary>
        /// Fixed at 1 here, whereas Unity derives it from the sprite and the canvas, so native and
        /// preferred sizes here are raw sprite pixels.
        /// </summary>
        public float pixelsPerUnit => 1f;
        public override Texture mainTexture => overrideSprite != null ? overrideSprite.texture : null;

        // 圖的原始大小（佔位圖無尺寸時為 0）
        private Vector2 SpriteSize => overrideSprite != null ? overrideSprite.rect.size : Vector2.zero;

        public override void SetNativeSize()
        {
            if (overrideSprite == null || rectTransform == null) return;
            var rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = SpriteSize;
            SetAllDirty();
        }

        public virtual float minWidth => 0f;
        public virtual float preferredWidth => SpriteSize.x;
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        public virtual float preferredHeight => SpriteSize.y;
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }

        // 一個四邊形；Filled 水平/垂直時依 fillAmount 裁切
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            // Builds one plain quad. Sliced, Tiled and radial fills cover the whole rect, and
            // Horizontal or Vertical fill keeps the left or bottom part. Unity instead builds
            // slice, tile and radial meshes and honours fillOrigin.
            vh.Clear();
            var r = rectTransform != null ? rectTransform.rect : default;
            if (type == Type.Filled)
            {
                if (fillAmount <= 0f) return;
                if (fillMethod == FillMethod.Horizontal) r.width *= fillAmount;
                else if (fillMethod == FillMethod.Vertical) r.height *= fillAmount;
            }
            AddQuad(vh, r, color);
        }
    }
}
