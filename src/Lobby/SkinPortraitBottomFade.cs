/*
 * Fades a UI graphic toward the bottom of its parent RectTransform, which it treats as the
 * viewport. TryGetFadeRange maps the parent's bottom and top edges into this graphic's local space
 * and sets a band from the viewport bottom (alpha 0) up to a quarter of the viewport height (alpha
 * 1). A four-vertex quad is rebuilt by ModifyMesh as horizontal strips cut at the band edges, so
 * alpha ramps linearly inside the band. Any other mesh keeps its geometry and has each vertex's
 * alpha scaled in place.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Lobby
{
    /// <summary>依父層 Viewport 底部位置讓卡片淡出：四頂點的網格會在淡出帶的邊界切成多列，其餘網格則逐頂點調整透明度。</summary>
    [DisallowMultipleComponent]
    public class SkinPortraitBottomFade : BaseMeshEffect
    {
        /// <summary>
        /// Static, so all instances share these buffers; each is cleared before use.
        /// </summary>
        private static readonly List<UIVertex> VertexBuffer = new(4);
        private static readonly List<float> RowBuffer = new(4);
        private readonly Vector3[] _corners = new Vector3[4];
        // 淡出帶在 Viewport 高度中的占比
        private const float FadeRatio = 0.25f;

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive() || vh.currentVertCount == 0)
            {
                return;
            }

            if (!TryGetFadeRange(out float fadeEndY, out float fadeStartY))
            {
                return;
            }

            // Meshes with other vertex counts are not split; only their vertex alpha is scaled.
            if (vh.currentVertCount != 4)
            {
                ApplyPerVertex(vh, fadeEndY, fadeStartY);
                return;
            }

            // Vertices are read in the order bottom-left, top-left, top-right, bottom-right, which
            // the names on the next line assume.
            VertexBuffer.Clear();
            for (int i = 0; i < 4; i++)
            {
                UIVertex v = default;
                vh.PopulateUIVertex(ref v, i);
                VertexBuffer.Add(v);
            }

            UIVertex bl = VertexBuffer[0], tl = VertexBuffer[1], tr = VertexBuffer[2], br = VertexBuffer[3];
            float yBottom = bl.position.y, yTop = tl.position.y;
            // A quad whose top is not above its bottom is left unchanged.
            if (yTop <= yBottom)
            {
                return;
            }

            // Cut lines go in ascending y; a band edge is added only if strictly inside the quad,
            // and the start edge only if above the end edge. Example: quad 0..100, band 20..60
            // gives cuts 0, 20, 60, 100, three strips.
            RowBuffer.Clear();
            RowBuffer.Add(yBottom);
            if (fadeEndY > yBottom && fadeEndY < yTop)
            {
                RowBuffer.Add(fadeEndY);
            }

            if (fadeStartY > yBottom && fadeStartY < yTop && fadeStartY > fadeEndY)
            {
                RowBuffer.Add(fadeStartY);
            }

            RowBuffer.Add(yTop);

            vh.Clear();
            for (int i = 0; i < RowBuffer.Count; i++)
            {
                float localY = RowBuffer[i];
                
                // Fraction of the quad's height, used to interpolate position, uv and color
                // between the bottom and top edges.
                float t = (localY - yBottom) / (yTop - yBottom);
                
                // Zero at or below fadeEndY, one at or above fadeStartY; the 0.0001 floor avoids
                // dividing by zero. Example: y 40 in band 20..60 gives 0.5.
                float alpha = Mathf.Clamp01((localY - fadeEndY) / Mathf.Max(0.0001f, fadeStartY - fadeEndY));

                vh.AddVert(LerpVertex(bl, tl, t, alpha)); // 左邊向量: index 0 (左側)
                vh.AddVert(LerpVertex(br, tr, t, alpha)); // 右邊向量: index 1 (右側)

                if (i == 0)
                {
                    continue;
                }

                // The previous cut line's vertices sit at baseIndex (left) and baseIndex+1
                // (right), the current line's at +2 and +3; two triangles fill the strip between
                // them.
                int baseIndex = (i - 1) * 2;
                vh.AddTriangle(baseIndex, baseIndex + 2, baseIndex + 3);
                vh.AddTriangle(baseIndex + 3, baseIndex + 1, baseIndex);
            }
        }

        private bool TryGetFadeRange(out float fadeEndY, out float fadeStartY)
        {
            fadeEndY = fadeStartY = 0f;
            var self = transform as RectTransform;
            var viewport = transform.parent as RectTransform;
            // Fails when this object or its parent is not a RectTransform, and the mesh is then
            // left unchanged.
            if (self == null || viewport == null)
            {
                return false;
            }

            // Corner 0 is the viewport's bottom-left and corner 1 its top-left, both taken into
            // this graphic's local space.
            viewport.GetWorldCorners(_corners);
            float viewportBottomY = self.InverseTransformPoint(_corners[0]).y;
            float viewportTopY = self.InverseTransformPoint(_corners[1]).y;
            if (viewportTopY <= viewportBottomY)
            {
                return false;
            }

            fadeEndY = viewportBottomY;
            // Example: viewport from -500 to 500 locally gives fadeEndY -500 and fadeStartY -250.
            fadeStartY = viewportBottomY + (viewportTopY - viewportBottomY) * FadeRatio;
            return true;
        }

        private static UIVertex LerpVertex(UIVertex a, UIVertex b, float t, float alpha)
        {
            // Copying a keeps its other channels; only position, uv0 and color are interpolated,
            // then alpha is multiplied, e.g. 200 at alpha 0.5 becomes 100.
            UIVertex v = a;
            v.position = Vector3.Lerp(a.position, b.position, t);
            v.uv0 = Vector4.Lerp(a.uv0, b.uv0, t);
            Color32 color = Color32.Lerp(a.color, b.color, t);
            color.a = (byte)Mathf.RoundToInt(color.a * alpha);
            v.color = color;
            return v;
        }

        private static void ApplyPerVertex(VertexHelper vh, float fadeEndY, float fadeStartY)
        {
            var v = new UIVertex();
            // Uses the same alpha rule with each vertex's own y, so within a triangle alpha blends
            // between its vertices rather than following the band edges.
            for (int i = 0; i < vh.currentVertCount; i++)
            {
                vh.PopulateUIVertex(ref v, i);
                float alpha = Mathf.Clamp01(
                    (v.position.y - fadeEndY) / Mathf.Max(0.0001f, fadeStartY - fadeEndY));
                Color32 color = v.color;
                color.a = (byte)Mathf.RoundToInt(color.a * alpha);
                v.color = color;
                vh.SetUIVertex(v, i);
            }
        }
    }
}
