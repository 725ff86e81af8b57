/*
 * Builds a custom UI mesh. It has an optional card quad the size of cardSize, then a square icon
 * quad of side iconSize, centred on the origin. Any property setter marks the vertices or the
 * material dirty, so the mesh is rebuilt on Unity's next canvas update. mainTexture returns the
 * icon, so both quads are drawn with that texture.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ESP.SkillUpgradeV24
{
    /// <summary>
    /// 技能卡圖形：卡框（cardSize，hideFrame 時不畫）加上置中的正方形圖示（iconSize），
    /// 圖示取 icon 的 iconUV 區域，並裁到 iconClip 之內。
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public sealed class SkillUpgradeGraphic : MaskableGraphic
    {
        public static readonly Vector2 DefaultCardSize = new Vector2(262f, 340f);

        [SerializeField] private float _iconSize = 318f;
        [SerializeField] private Vector2 _cardSize = DefaultCardSize;
        [SerializeField] private bool _hideFrame;
        [SerializeField] private Texture _icon;
        private Vector4 _iconUV = new Vector4(0f, 0f, 1f, 1f);
        private Vector4 _iconClip = new Vector4(0f, 0f, 1f, 1f);

        public float iconSize { get => _iconSize; set { _iconSize = value; SetVerticesDirty(); } }
        public Vector2 cardSize { get => _cardSize; set { _cardSize = value; SetVerticesDirty(); } }
        public bool hideFrame { get => _hideFrame; set { _hideFrame = value; SetVerticesDirty(); } }
        /// <summary>
        /// Only the texture changes, and it reaches the renderer through mainTexture, so the
        /// material is marked dirty instead of the vertices.
        /// </summary>
        public Texture icon { get => _icon; set { _icon = value; SetMaterialDirty(); } }
        public Vector4 iconUV { get => _iconUV; set { _iconUV = value; SetVerticesDirty(); } }
        public Vector4 iconClip { get => _iconClip; set { _iconClip = value; SetVerticesDirty(); } }

        public override Texture mainTexture => _icon;

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            if (!_hideFrame)
            {
                AddQuad(vh, new Rect(-_cardSize * 0.5f, _cardSize), color);
            }

            // 圖示在 uv 空間裁到 iconClip，位置依比例同步縮
            float half = _iconSize * 0.5f;
            // Intersects the icon's UV rectangle with the clip rectangle.
            float u0 = Mathf.Max(_iconUV.x, _iconClip.x), v0 = Mathf.Max(_iconUV.y, _iconClip.y);
            float u1 = Mathf.Min(_iconUV.z, _iconClip.z), v1 = Mathf.Min(_iconUV.w, _iconClip.w);
            // If there is no texture or the intersection is empty, only the frame is drawn.
            if (_icon == null || u1 <= u0 || v1 <= v0)
            {
                return;
            }

            float du = _iconUV.z - _iconUV.x, dv = _iconUV.w - _iconUV.y;
            // Positions are scaled by the same ratio as the clipped UVs. Example: iconSize 318,
            // iconUV (0,0,1,1), clip u from 0.25. Then x0 = -159 + 318·0.25 = -79.5 and x1 = 159,
            // so the remaining part of the icon stays where it was.
            float x0 = -half + _iconSize * (u0 - _iconUV.x) / du, x1 = -half + _iconSize * (u1 - _iconUV.x) / du;
            float y0 = -half + _iconSize * (v0 - _iconUV.y) / dv, y1 = -half + _iconSize * (v1 - _iconUV.y) / dv;
            // Vertex indices start after any frame vertices already added.
            int i = vh.currentVertCount;
            vh.AddVert(new Vector3(x0, y0), color, new Vector2(u0, v0));
            vh.AddVert(new Vector3(x0, y1), color, new Vector2(u0, v1));
            vh.AddVert(new Vector3(x1, y1), color, new Vector2(u1, v1));
            vh.AddVert(new Vector3(x1, y0), color, new Vector2(u1, v0));
            vh.AddTriangle(i, i + 1, i + 2);
            vh.AddTriangle(i + 2, i + 3, i);
        }
    }
}
