// Stand-in for UnityEngine.UI Graphic, MaskableGraphic, VertexHelper, UIVertex, mesh effects and CanvasRenderer.
// Nothing is drawn: a dirty, active graphic rebuilds its mesh before the frame renders
// (OnPopulateMesh, then every IMeshModifier on the object), so custom graphics and effects run.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>
    /// CanvasRenderer only stores a color, and its Clear does nothing, unlike Unity's, which holds
    /// the mesh and material the canvas draws.
    /// </summary>
    public class CanvasRenderer : Component
    {
        private Color _color = Color.white;
        public void SetColor(Color color) => _color = color;
        public Color GetColor() => _color;
        public void Clear() { }
    }
}

namespace UnityEngine.UI
{
    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector4 uv0, uv1, uv2, uv3;
    }

    public class VertexHelper : System.IDisposable
    {
        private readonly List<UIVertex> _verts = new List<UIVertex>();
        private readonly List<int> _indices = new List<int>();

        public VertexHelper() { }
        /// <summary>
        /// The mesh argument is ignored and the helper starts empty; Unity's constructor copies the
        /// mesh's vertices and indices.
        /// </summary>
        public VertexHelper(Mesh m) { }

        public int currentVertCount => _verts.Count;
        public void Clear() { _verts.Clear(); _indices.Clear(); }
        public void Dispose() => Clear();
        public void PopulateUIVertex(ref UIVertex vertex, int i) => vertex = _verts[i];
        public void SetUIVertex(UIVertex vertex, int i) => _verts[i] = vertex;

        public void AddVert(UIVertex v) => _verts.Add(v);
        public void AddVert(Vector3 position, Color32 color, Vector4 uv0) => AddVert(position, color, uv0, Vector4.zero, new Vector3(0f, 0f, -1f), new Vector4(1f, 0f, 0f, -1f));
        public void AddVert(Vector3 position, Color32 color, Vector4 uv0, Vector4 uv1, Vector3 normal, Vector4 tangent) => AddVert(position, color, uv0, uv1, Vector4.zero, Vector4.zero, normal, tangent);
        public void AddVert(Vector3 position, Color32 color, Vector4 uv0, Vector4 uv1, Vector4 uv2, Vector4 uv3, Vector3 normal, Vector4 tangent)
            => _verts.Add(new UIVertex { position = position, color = color, uv0 = uv0, uv1 = uv1, uv2 = uv2, uv3 = uv3, normal = normal, tangent = tangent });
        public void AddTriangle(int idx0, int idx1, int idx2) { _indices.Add(idx0); _indices.Add(idx1); _indices.Add(idx2); }

        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            if (verts == null) return;
            int start = currentVertCount;
            _verts.AddRange(verts);
            for (int i = 0; i < verts.Count; i++) _indices.Add(start + i);
        }

        // 依三角形展開成頂點串流（每個索引一個頂點）
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (var i in _indices) stream.Add(_verts[i]);
        }
    }

    public interface IMeshModifier
    {
        void ModifyMesh(VertexHelper verts);
    }

    public interface IMaterialModifier
    {
        Material GetModifiedMaterial(Material baseMaterial);
    }

    public interface ICanvasElement
    {
        void Rebuild(CanvasUpdate executing);
        Transform transform { get; }
        void LayoutComplete();
        void GraphicUpdateComplete();
        bool IsDestroyed();
    }

    public enum CanvasUpdate { Prelayout, Layout, PostLayout, PreRender, LatePreRender, MaxUpdateValue }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour, ICanvasElement
    {
        private static readonly HashSet<Graphic> Dirty = new HashSet<Graphic>(ReferenceEqualityComparer.Instance);
        private static Material _defaultMaterial;

        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        static Graphic()
        {
            EngineHost.BeforeRender += PerformUpdate;
        }

        // 版面先重建，再重建髒的圖形：OnPopulateMesh 後依序套用同物件上的 IMeshModifier
        internal static void PerformUpdate()
        {
            LayoutRebuilder.FlushPending();
            var list = new List<Graphic>(Dirty);
            Dirty.Clear();
            foreach (var g in list)
            {
                try { if (g != null && g.IsActive()) g.Rebuild(CanvasUpdate.PreRender); }
                catch (System.Exception e) { Debug.LogException(e); }
            }
        }

        public static Material defaultGraphicMaterial => _defaultMaterial ??= new Material((Shader)null) { name = "Default UI Material" };

        public virtual Color color { get => m_Color; set { m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public virtual Material defaultMaterial => defaultGraphicMaterial;
        public virtual Material material { get => m_Material != null ? m_Material : defaultMaterial; set { m_Material = value; SetMaterialDirty(); } }
        /// <summary>
        /// Unity's Graphic returns a white texture here, not null.
        /// </summary>
        public virtual Texture mainTexture => null;
        public int depth => -1;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        public virtual void SetLayoutDirty() { if (rectTransform != null) LayoutRebuilder.MarkLayoutForRebuild(rectTransform); }
        /// <summary>
        /// Material changes queue no rebuild here; Unity registers the graphic for a material
        /// update.
        /// </summary>
        public virtual void SetMaterialDirty() { }
        public virtual void SetVerticesDirty()
        {
            Dirty.Add(this);
        }

        protected override void OnEnable() { SetAllDirty(); }
        /// <summary>
        /// Disabling does nothing here, while Unity's Graphic also clears its CanvasRenderer and
        /// marks the layout for rebuild; a disabled graphic left in the dirty set is skipped by the
        /// IsActive check in PerformUpdate.
        /// </summary>
        protected override void OnDisable() { }

        public virtual void Rebuild(CanvasUpdate update)
        {
            if (update != CanvasUpdate.PreRender) return;
            var vh = new VertexHelper();
            OnPopulateMesh(vh);
            foreach (var m in GetComponents<IMeshModifier>()) m.ModifyMesh(vh);
            UpdateGeometryDone(vh);
        }

        // 重建結果（保留頂點，供檢查）
        public List<UIVertex> lastVertices { get; } = new List<UIVertex>();
        public int lastVertCount => lastVertices.Count;
        private void UpdateGeometryDone(VertexHelper vh)
        {
            lastVertices.Clear();
            var v = new UIVertex();
            for (int i = 0; i < vh.currentVertCount; i++) { vh.PopulateUIVertex(ref v, i); lastVertices.Add(v); }
        }

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            var r = rectTransform != null ? rectTransform.rect : default;
            AddQuad(vh, r, color);
        }

        protected static void AddQuad(VertexHelper vh, Rect r, Color32 c)
        {
            int i = vh.currentVertCount;
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f));
            vh.AddTriangle(i, i + 1, i + 2);
            vh.AddTriangle(i + 2, i + 3, i);
        }

        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        public virtual void SetNativeSize() { }

        // 淡入淡出沒有過程，直接到終值
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) => CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            var c = canvasRenderer.GetColor();
            canvasRenderer.SetColor(new Color(useRGB ? targetColor.r : c.r, useRGB ? targetColor.g : c.g, useRGB ? targetColor.b : c.b, useAlpha ? targetColor.a : c.a));
        }
    }

    public abstract class MaskableGraphic : Graphic, IMaterialModifier
    {
        /// <summary>
        /// Unity's MaskableGraphic swaps in a stencil material when a Mask is above it; here the
        /// base material always comes back unchanged.
        /// </summary>
        public virtual Material GetModifiedMaterial(Material baseMaterial) => baseMaterial;
    }

    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        protected Graphic graphic => GetComponent<Graphic>();

        protected override void OnEnable() { if (graphic != null) graphic.SetVerticesDirty(); }
        protected override void OnDisable() { if (graphic != null) graphic.SetVerticesDirty(); }
        public abstract void ModifyMesh(VertexHelper vh);
        public virtual void ModifyMesh(Mesh mesh) { }
    }

    public class Shadow : BaseMeshEffect
    {
        [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] private Vector2 m_EffectDistance = new Vector2(1f, -1f);
        [SerializeField] private bool m_UseGraphicAlpha = true;

        public Color effectColor { get => m_EffectColor; set { m_EffectColor = value; if (graphic != null) graphic.SetVerticesDirty(); } }
        /// <summary>
        /// Unity clamps each axis of the distance to between -600 and 600; here any value is stored
        /// as given.
        /// </summary>
        public Vector2 effectDistance { get => m_EffectDistance; set { m_EffectDistance = value; if (graphic != null) graphic.SetVerticesDirty(); } }
        public bool useGraphicAlpha { get => m_UseGraphicAlpha; set { m_UseGraphicAlpha = value; if (graphic != null) graphic.SetVerticesDirty(); } }

        // 在原網格前加一份位移、改色的複本
        protected void ApplyShadow(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            for (int i = start; i < end; i++)
            {
                var v = verts[i];
                verts.Add(v);
                v.position = new Vector3(v.position.x + x, v.position.y + y, v.position.z);
                var c = color;
                if (m_UseGraphicAlpha) c.a = (byte)(c.a * verts[i].color.a / 255);
                v.color = c;
                verts[i] = v;
            }
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            var verts = new List<UIVertex>();
            vh.GetUIVertexStream(verts);
            ApplyShadow(verts, effectColor, 0, verts.Count, effectDistance.x, effectDistance.y);
            vh.Clear();
            vh.AddUIVertexTriangleStream(verts);
        }
    }

    public class Outline : Shadow
    {
        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            var verts = new List<UIVertex>();
            vh.GetUIVertexStream(verts);
            int n = verts.Count, start = 0;
            foreach (var (x, y) in new[] { (1, 1), (1, -1), (-1, 1), (-1, -1) })
            {
                ApplyShadow(verts, effectColor, start, start + n, effectDistance.x * x, effectDistance.y * y);
                start += n;
            }
            vh.Clear();
            vh.AddUIVertexTriangleStream(verts);
        }
    }
}
