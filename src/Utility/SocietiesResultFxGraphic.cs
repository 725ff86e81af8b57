/*
 * Draws gradient light shapes for the result effects as a UI graphic built from four-vertex quads,
 * with alpha fading between solid and clear edges. OnPopulateMesh rebuilds the vertices from the
 * rect and the graphic colour whenever Unity asks. The FxShape setter marks the mesh dirty, so a
 * shape change redraws it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Utility
{
    /// <summary>
    /// 結算特效圖形：Streak 橫向掃光（兩端透明）、Shine 斜向光條、Spotlight 由底往上漸淡的光柱。
    /// </summary>
    public class SocietiesResultFxGraphic : MaskableGraphic
    {
        public enum Shape
        {
            Streak,
            Shine,
            Spotlight,
        }

        private Shape _shape;

        public Shape FxShape
        {
            get => _shape;
            // Flagging the vertices dirty makes the next canvas update call OnPopulateMesh again.
            set { _shape = value; SetVerticesDirty(); }
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            // The helper starts empty, so vertex indices below begin at 0.
            vh.Clear();
            Rect r = rectTransform.rect;
            Color32 solid = color;
            // Same RGB with zero alpha, so fades go transparent without shifting hue.
            Color32 clear = new Color(color.r, color.g, color.b, 0f);
            switch (_shape)
            {
                case Shape.Streak:
                    // 左透明 → 中實 → 右透明
                    float mid = r.center.x;
                    // Two quads meet at the centre: the left one goes from clear to solid and the
                    // right one from solid to clear, peaking at full colour in the middle.
                    AddQuad(vh, new Vector2(r.xMin, r.yMin), new Vector2(mid, r.yMax), clear, solid, true);
                    AddQuad(vh, new Vector2(mid, r.yMin), new Vector2(r.xMax, r.yMax), solid, clear, true);
                    break;
                case Shape.Shine:
                    // 平行四邊形，頂邊右移寬度一半
                    float skew = r.width * 0.5f;
                    int s = vh.currentVertCount;
                    vh.AddVert(new Vector3(r.xMin - skew * 0.5f, r.yMin), solid, Vector4.zero);
                    vh.AddVert(new Vector3(r.xMin + skew * 0.5f, r.yMax), solid, Vector4.zero);
                    vh.AddVert(new Vector3(r.xMax + skew * 0.5f, r.yMax), solid, Vector4.zero);
                    vh.AddVert(new Vector3(r.xMax - skew * 0.5f, r.yMin), solid, Vector4.zero);
                    // Vertices run bottom-left, top-left, top-right, bottom-right, so both
                    // triangles share the same winding.
                    vh.AddTriangle(s, s + 1, s + 2);
                    vh.AddTriangle(s, s + 2, s + 3);
                    break;
                // The default case covers Spotlight and any other value.
                default:
                    // 梯形光柱：底窄實、頂寬透明
                    int b = vh.currentVertCount;
                    // The base spans half the width around the centre; a width of 200 centred at 0
                    // gives a solid base from -50 to 50, fading to a clear top from -100 to 100.
                    float narrow = r.width * 0.25f;
                    vh.AddVert(new Vector3(r.center.x - narrow, r.yMin), solid, Vector4.zero);
                    vh.AddVert(new Vector3(r.xMin, r.yMax), clear, Vector4.zero);
                    vh.AddVert(new Vector3(r.xMax, r.yMax), clear, Vector4.zero);
                    vh.AddVert(new Vector3(r.center.x + narrow, r.yMin), solid, Vector4.zero);
                    vh.AddTriangle(b, b + 1, b + 2);
                    vh.AddTriangle(b, b + 2, b + 3);
                    break;
            }
        }

        private static void AddQuad(VertexHelper vh, Vector2 min, Vector2 max, Color32 left, Color32 right, bool horizontal)
        {
            // The left pair takes the left colour and the right pair the right colour, so the
            // colour is interpolated across x.
            int i = vh.currentVertCount;
            vh.AddVert(new Vector3(min.x, min.y), left, Vector4.zero);
            vh.AddVert(new Vector3(min.x, max.y), left, Vector4.zero);
            vh.AddVert(new Vector3(max.x, max.y), right, Vector4.zero);
            vh.AddVert(new Vector3(max.x, min.y), right, Vector4.zero);
            vh.AddTriangle(i, i + 1, i + 2);
            vh.AddTriangle(i, i + 2, i + 3);
        }
    }
}
