/*
 * Draws confetti as a UI mesh. Play seeds 40 pieces along the top edge of the RectTransform,
 * Update moves them each frame, and OnPopulateMesh turns each piece into a rotated rectangle.
 * _time doubles as the running flag: -1 means idle, and 0 or more means playing. When it reaches
 * Lifetime, Stop clears the pieces. Every change calls SetVerticesDirty so the canvas rebuilds the
 * mesh.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Utility
{
    /// <summary>
    /// 彩帶：Play 由頂端灑下一批彩片（重力、旋轉），落出畫面後結束；Layer 決定種子與大小（0 後景、2 前景）。
    /// </summary>
    public class RewardConfettiGraphic : MaskableGraphic
    {
        private const int PieceCount = 40;
        /// <summary>
        /// Update scales this by 0.3, so vertical velocity effectively drops by 270 units per
        /// second every second.
        /// </summary>
        private const float Gravity = -900f;
        private const float Lifetime = 3f;

        private static readonly Color[] Palette =
        {
            new Color32(246, 184, 60, 255), new Color32(237, 121, 108, 255), new Color32(102, 190, 222, 255),
            new Color32(120, 200, 120, 255), Color.white,
        };

        public int Layer;

        private struct Piece
        {
            public Vector2 Pos;
            public Vector2 Vel;
            public float Angle;
            public float Spin;
            public float Size;
            public Color Color;
        }

        private readonly List<Piece> _pieces = new List<Piece>();
        private float _time = -1f;

        public bool IsPlaying => _time >= 0f;

        public void Play()
        {
            Rect r = rectTransform.rect;
            // The seed depends only on Layer, so each layer replays the same pattern every time:
            // Layer 0 seeds 17 and Layer 2 seeds 7919 * 2 + 17 = 15855.
            var random = new System.Random(Layer * 7919 + 17);
            _pieces.Clear();
            for (int i = 0; i < PieceCount; i++)
            {
                // Horizontal speed lies in -150..150 and initial downward speed in 0..200, with
                // spin in -360..360 degrees per second. Size is 18..26 for Layer 2 and above,
                // otherwise 12..20.
                _pieces.Add(new Piece
                {
                    Pos = new Vector2(r.xMin + (float)random.NextDouble() * r.width, r.yMax),
                    Vel = new Vector2(((float)random.NextDouble() - 0.5f) * 300f, -(float)random.NextDouble() * 200f),
                    Angle = (float)random.NextDouble() * 360f,
                    Spin = ((float)random.NextDouble() - 0.5f) * 720f,
                    Size = (Layer >= 2 ? 18f : 12f) + (float)random.NextDouble() * 8f,
                    Color = Palette[random.Next(Palette.Length)],
                });
            }
            _time = 0f;
            SetVerticesDirty();
        }

        public void Stop()
        {
            _time = -1f;
            _pieces.Clear();
            SetVerticesDirty();
        }

        private void Update()
        {
            if (_time < 0f) return;
            float dt = Time.deltaTime;
            _time += dt;
            for (int i = 0; i < _pieces.Count; i++)
            {
                Piece p = _pieces[i];
                p.Vel.y += Gravity * dt * 0.3f;
                p.Pos += p.Vel * dt;
                p.Angle += p.Spin * dt;
                _pieces[i] = p;
            }
            // The pieces are dropped once 3 seconds of deltaTime have accumulated, whether or not
            // they have left the rect.
            if (_time >= Lifetime) Stop();
            else SetVerticesDirty();
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            foreach (Piece p in _pieces)
            {
                Quaternion rot = Quaternion.Euler(0f, 0f, p.Angle);
                int i = vh.currentVertCount;
                float h = p.Size * 0.5f;
                // Each quad is Size wide and Size/2 tall, rotated about its centre by Angle in the
                // rect's local coordinates.
                vh.AddVert((Vector3)p.Pos + rot * new Vector3(-h, -h * 0.5f), p.Color, Vector4.zero);
                vh.AddVert((Vector3)p.Pos + rot * new Vector3(-h, h * 0.5f), p.Color, Vector4.zero);
                vh.AddVert((Vector3)p.Pos + rot * new Vector3(h, h * 0.5f), p.Color, Vector4.zero);
                vh.AddVert((Vector3)p.Pos + rot * new Vector3(h, -h * 0.5f), p.Color, Vector4.zero);
                // The two triangles share vertices i and i+2 to cover the quad; i is offset by the
                // vertices already added for earlier pieces.
                vh.AddTriangle(i, i + 1, i + 2);
                vh.AddTriangle(i, i + 2, i + 3);
            }
        }
    }
}
