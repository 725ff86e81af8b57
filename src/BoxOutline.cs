/*
 * Draws an outline by drawing the whole mesh several times at offsets spread over a grid, with the
 * original copy drawn last so it sits on top.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 方框描邊：在 (±x, ±y) 範圍內取 (2·half+1)² 個位移點畫描邊，比 Outline 的四角更圓滑
/// </summary>
public class BoxOutline : Shadow
{
    public int halfSampleCountX = 1;
    public int halfSampleCountY = 1;

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive()) return;
        var verts = new List<UIVertex>();
        vh.GetUIVertexStream(verts);
        int count = verts.Count, start = 0;
        int hx = Mathf.Max(halfSampleCountX, 1), hy = Mathf.Max(halfSampleCountY, 1);
        for (int x = -hx; x <= hx; x++)
        {
            for (int y = -hy; y <= hy; y++)
            {
                if (x == 0 && y == 0) continue;
                int end = verts.Count;
                // Shadow.ApplyShadow copies the range [start, start+count) to the end of the list
                // and turns the range itself into the offset copy, so the next pass starts where
                // the fresh originals now begin. Example: hx = 2 gives offsets -d, -d/2, 0, d/2, d
                // per axis, 24 passes, and 25·count vertices in total.
                ApplyShadow(verts, effectColor, start, start + count, effectDistance.x * x / hx, effectDistance.y * y / hy);
                start = end;
            }
        }
        vh.Clear();
        vh.AddUIVertexTriangleStream(verts);
    }
}
