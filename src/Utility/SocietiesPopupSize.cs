/*
 * Maps each popup size to a fixed width and height; Get clamps out-of-range enum values, so a cast
 * value of 5 gets the Large size.
 */
using UnityEngine;

namespace Utility
{
    /// <summary>社團說明卡尺寸（值即卡片底圖索引）</summary>
    public enum SocietiesPopupSize
    {
        Small,
        Medium,
        Large,
    }

    public static class SocietiesPopupSizeTable
    {
        private static readonly Vector2[] Sizes = { new Vector2(860f, 640f), new Vector2(860f, 980f), new Vector2(860f, 1400f) };

        public static Vector2 Get(SocietiesPopupSize size)
        {
            return Sizes[Mathf.Clamp((int)size, 0, Sizes.Length - 1)];
        }
    }
}
