using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Utility
{
    /// <summary>
    /// 方框取樣的描邊：在 effectDistance 範圍內依 (2x+1)×(2y+1) 個位移各畫一份描邊色，原圖畫在最上層。
    /// </summary>
    public class BoxOutline : Shadow
    {
        public int halfSampleCountX = 1;
        public int halfSampleCountY = 1;

        private static readonly List<UIVertex> Verts = new List<UIVertex>();

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive() || vh.currentVertCount == 0)
            {
                return;
            }
            Verts.Clear();
            var v = new UIVertex();
            for (int i = 0; i < vh.currentVertCount; i++)
            {
                vh.PopulateUIVertex(ref v, i);
                Verts.Add(v);
            }
            var original = new List<UIVertex>(Verts);
            vh.Clear();
            int hx = Mathf.Max(1, halfSampleCountX), hy = Mathf.Max(1, halfSampleCountY);
            Color32 color = effectColor;
            for (int x = -hx; x <= hx; x++)
            {
                for (int y = -hy; y <= hy; y++)
                {
                    if (x == 0 && y == 0) continue;
                    var offset = new Vector3(effectDistance.x * x / hx, effectDistance.y * y / hy, 0f);
                    AddQuads(vh, original, offset, color);
                }
            }
            AddQuads(vh, original, Vector3.zero, null);
        }

        private static void AddQuads(VertexHelper vh, List<UIVertex> verts, Vector3 offset, Color32? color)
        {
            var quad = new UIVertex[4];
            for (int i = 0; i + 3 < verts.Count; i += 4)
            {
                for (int k = 0; k < 4; k++)
                {
                    var u = verts[i + k];
                    u.position += offset;
                    if (color.HasValue)
                    {
                        var c = color.Value;
                        c.a = (byte)(c.a * u.color.a / 255);
                        u.color = c;
                    }
                    quad[k] = u;
                }
                vh.AddUIVertexQuad(quad);
            }
        }
    }
}
