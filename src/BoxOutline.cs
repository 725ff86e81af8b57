using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 方框取樣的外描邊：在 (±distance) 範圍內取 (2·halfSampleCountX+1)×(2·halfSampleCountY+1) 個位移複本（不含原位）。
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
        int n = verts.Count;
        int start = 0;
        float stepX = halfSampleCountX > 0 ? effectDistance.x / halfSampleCountX : 0f;
        float stepY = halfSampleCountY > 0 ? effectDistance.y / halfSampleCountY : 0f;
        for (int x = -halfSampleCountX; x <= halfSampleCountX; x++)
        {
            for (int y = -halfSampleCountY; y <= halfSampleCountY; y++)
            {
                if (x == 0 && y == 0) continue;
                ApplyShadow(verts, effectColor, start, start + n, stepX * x, stepY * y);
                start += n;
            }
        }
        vh.Clear();
        vh.AddUIVertexTriangleStream(verts);
    }
}
