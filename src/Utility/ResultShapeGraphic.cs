/*
 * Draws simple UI shapes as meshes, with no texture. OnPopulateMesh rebuilds the mesh from the
 * current rect and picks a builder by shape. Rounded rectangles and ellipses become triangle fans
 * around the rect's center, chamfers and triangles become fans from their first corner, and the
 * check and cross marks are stroked as one quad per line segment. Every property setter marks the
 * vertices dirty, so changes redraw on the next canvas update. Create builds a child object with
 * raycasting turned off.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Utility
{
    /// <summary>
    /// Shape graphic without image assets: every shape is a triangle fan built in code.
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public sealed class ResultShapeGraphic : MaskableGraphic
    {
        public enum ShapeType
        {
            RoundedRect, // rounded rectangle (corners per RoundLeft/RoundRight)
            Chamfer,     // 45° chamfered rectangle (all four corners cut)
            Circle,      // circle (ellipse for non-square rects)
            TriangleUp,  // upward-pointing triangle (fills the rect)
            /// <summary>
            /// Check mark stroked from CheckPoints with Thickness.
            /// </summary>
            Check,
            /// <summary>
            /// Two crossing diagonals, each stroked as a single segment.
            /// </summary>
            Cross,
        }

        /// <summary>
        /// Each rounded corner sweeps 90 degrees in 8 steps, giving 9 vertices; the circle uses 40
        /// rim vertices, 9 degrees apart.
        /// </summary>
        private const int CornerSegments = 8;
        private const int CircleSegments = 40;
        private const float GlyphDesignSize = 52f;

        /// <summary>
        /// Glyph points in a 52-unit design box whose y grows downward; AddPolyline flips y and
        /// scales them to the rect.
        /// </summary>
        private static readonly Vector2[] CheckPoints = { new Vector2(15, 27), new Vector2(23, 35), new Vector2(38, 18) };
        private static readonly Vector2[] CrossPointsA = { new Vector2(15, 15), new Vector2(37, 37) };
        private static readonly Vector2[] CrossPointsB = { new Vector2(37, 15), new Vector2(15, 37) };

        private ShapeType _shape;
        private float _radius;
        /// <summary>
        /// Stroke width in design units, scaled with the glyph; only the Check and Cross shapes use
        /// it.
        /// </summary>
        private float _thickness = 4f;
        private bool _roundLeft = true;
        private bool _roundRight = true;

        public ShapeType Shape
        {
            get => _shape;
            set { _shape = value; SetVerticesDirty(); }
        }

        /// <summary>Corner radius in this rect's space.</summary>
        public float Radius
        {
            get => _radius;
            set { _radius = value; SetVerticesDirty(); }
        }

        public float Thickness
        {
            get => _thickness;
            set { _thickness = value; SetVerticesDirty(); }
        }

        public bool RoundLeft
        {
            get => _roundLeft;
            set { _roundLeft = value; SetVerticesDirty(); }
        }

        public bool RoundRight
        {
            get => _roundRight;
            set { _roundRight = value; SetVerticesDirty(); }
        }

        public static ResultShapeGraphic Create(string name, Transform parent, ShapeType shape, Color color,
            float radius = 0f)
        {
            var go = new GameObject(name, typeof(RectTransform)) { layer = parent.gameObject.layer };
            go.transform.SetParent(parent, false);
            var graphic = go.AddComponent<ResultShapeGraphic>();
            // Raycasting is off so the shape does not catch pointer events meant for controls
            // behind it.
            graphic.raycastTarget = false;
            graphic._shape = shape;
            graphic._radius = radius;
            graphic.color = color;
            return graphic;
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            var r = rectTransform.rect;
            // A rect with zero or negative size produces an empty mesh, since the mesh was cleared
            // above.
            if (r.width <= 0f || r.height <= 0f)
            {
                return;
            }

            Color32 c = this.color;
            switch (_shape)
            {
                case ShapeType.RoundedRect:
                    PopulateRounded(vh, r, c);
                    break;
                case ShapeType.Chamfer:
                    PopulateChamfer(vh, r, c);
                    break;
                case ShapeType.Circle:
                    PopulateEllipse(vh, r, c);
                    break;
                case ShapeType.TriangleUp:
                    AddPolygon(vh, c, new Vector2(r.xMin, r.yMin), new Vector2(r.xMax, r.yMin), new Vector2(r.center.x, r.yMax));
                    break;
                case ShapeType.Check:
                    AddPolyline(vh, r, c, CheckPoints);
                    break;
                case ShapeType.Cross:
                    AddPolyline(vh, r, c, CrossPointsA);
                    AddPolyline(vh, r, c, CrossPointsB);
                    break;
            }
        }

        #region Geometry

        private void PopulateRounded(VertexHelper vh, Rect r, Color32 c)
        {
            // The radius is capped at half the shorter side: a 100x40 rect with radius 30 uses 20.
            // A side with rounding off uses radius 0, so its corners become single sharp points.
            float rad = Mathf.Clamp(_radius, 0f, Mathf.Min(r.width, r.height) * 0.5f);
            float left = _roundLeft ? rad : 0f;
            float right = _roundRight ? rad : 0f;

            int center = vh.currentVertCount;
            vh.AddVert(r.center, c, Vector4.zero);
            int first = vh.currentVertCount;
            // Corners run counter-clockwise from bottom right, and each arc starts where the
            // previous side's straight edge ends. The fan triangles between consecutive corners
            // therefore form the straight edges.
            AddCorner(vh, c, new Vector2(r.xMax - right, r.yMin + right), right, -90f);
            AddCorner(vh, c, new Vector2(r.xMax - right, r.yMax - right), right, 0f);
            AddCorner(vh, c, new Vector2(r.xMin + left, r.yMax - left), left, 90f);
            AddCorner(vh, c, new Vector2(r.xMin + left, r.yMin + left), left, 180f);
            CloseFan(vh, center, first);
        }

        private static void AddCorner(VertexHelper vh, Color32 c, Vector2 pivot, float rad, float startDeg)
        {
            if (rad <= 0f)
            {
                vh.AddVert(pivot, c, Vector4.zero);
                return;
            }

            for (int i = 0; i <= CornerSegments; i++)
            {
                // Angles step by 90/8 = 11.25 degrees and include both end points, for example -90
                // and 0 for the bottom-right corner.
                float a = (startDeg + 90f * i / CornerSegments) * Mathf.Deg2Rad;
                vh.AddVert(pivot + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * rad, c, Vector4.zero);
            }
        }

        private void PopulateChamfer(VertexHelper vh, Rect r, Color32 c)
        {
            // Radius doubles as the cut size. At half the shorter side, for example 20 on a 100x40
            // rect, the two short sides shrink to a point.
            float ch = Mathf.Clamp(_radius, 0f, Mathf.Min(r.width, r.height) * 0.5f);
            AddPolygon(vh, c,
                new Vector2(r.xMin + ch, r.yMin),
                new Vector2(r.xMax - ch, r.yMin),
                new Vector2(r.xMax, r.yMin + ch),
                new Vector2(r.xMax, r.yMax - ch),
                new Vector2(r.xMax - ch, r.yMax),
                new Vector2(r.xMin + ch, r.yMax),
                new Vector2(r.xMin, r.yMax - ch),
                new Vector2(r.xMin, r.yMin + ch));
        }

        private static void PopulateEllipse(VertexHelper vh, Rect r, Color32 c)
        {
            int center = vh.currentVertCount;
            vh.AddVert(r.center, c, Vector4.zero);
            int first = vh.currentVertCount;
            for (int i = 0; i < CircleSegments; i++)
            {
                float a = 2f * Mathf.PI * i / CircleSegments;
                // Using half the width and half the height as radii makes the ellipse touch all
                // four edges of the rect.
                vh.AddVert(r.center + new Vector2(Mathf.Cos(a) * r.width, Mathf.Sin(a) * r.height) * 0.5f, c,
                    Vector4.zero);
            }

            CloseFan(vh, center, first);
        }

        private static void AddPolygon(VertexHelper vh, Color32 c, params Vector2[] points)
        {
            int start = vh.currentVertCount;
            foreach (var p in points)
            {
                vh.AddVert(p, c, Vector4.zero);
            }

            // Fans from the first point, which fills convex polygons; n points give n - 2
            // triangles.
            for (int i = 1; i < points.Length - 1; i++)
            {
                vh.AddTriangle(start, start + i, start + i + 1);
            }
        }

        private static void CloseFan(VertexHelper vh, int center, int first)
        {
            // Triangles join each rim vertex to the next, and the last triangle wraps back to the
            // first vertex to close the shape.
            int last = vh.currentVertCount - 1;
            for (int i = first; i < last; i++)
            {
                vh.AddTriangle(center, i, i + 1);
            }

            vh.AddTriangle(center, last, first);
        }

        /// <summary>Strokes a design-space polyline (52-unit glyph box, points centered on the
        /// rect, y inverted) as quads. The glyph scale follows the rect's SHORTER side so the
        /// mark stays undistorted.</summary>
        private void AddPolyline(VertexHelper vh, Rect r, Color32 c, Vector2[] design)
        {
            // For example, a 104x200 rect gives glyph 2. A Thickness of 4 then gives a half-width
            // of 4, and the design box becomes a 104-unit square whose top-left corner is origin.
            float glyph = Mathf.Min(r.width, r.height) / GlyphDesignSize;
            float w = _thickness * glyph * 0.5f;
            Vector2 origin = new Vector2(r.center.x - GlyphDesignSize * glyph * 0.5f, r.center.y + GlyphDesignSize * glyph * 0.5f);

            var points = new Vector2[design.Length];
            for (int i = 0; i < design.Length; i++)
            {
                points[i] = origin + new Vector2(design[i].x, -design[i].y) * glyph;
            }

            for (int i = 0; i < points.Length - 1; i++)
            {
                var dir = (points[i + 1] - points[i]).normalized;
                var normal = new Vector2(-dir.y, dir.x) * w;
                // Each segment is extended by the half-width at both ends, so consecutive quads
                // overlap at shared points instead of meeting edge to edge.
                var a = points[i] - dir * w;
                var b = points[i + 1] + dir * w;
                AddPolygon(vh, c, a - normal, b - normal, b + normal, a + normal);
            }
        }

        #endregion
    }
}
