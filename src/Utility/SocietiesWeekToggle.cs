/*
 * Colors the two week tab labels. Bind stores the Text references, then Refresh gives the selected
 * label the dark color and the other the grey one, skipping any label that is null.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Utility
{
    /// <summary>
    /// 本週 / 上週 兩個頁籤文字：選中的亮色，另一個灰色。
    /// </summary>
    public class SocietiesWeekToggle
    {
        private static readonly Color OnColor = new Color32(53, 53, 53, 255);
        private static readonly Color OffColor = new Color32(160, 170, 178, 255);

        private Text _current;
        private Text _past;

        public void Bind(Text current, Text past)
        {
            _current = current;
            _past = past;
        }

        public void Refresh(bool pastSelected)
        {
            if (_current != null) _current.color = pastSelected ? OffColor : OnColor;
            if (_past != null) _past.color = pastSelected ? OnColor : OffColor;
        }
    }
}
