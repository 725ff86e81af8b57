/*
 * Sets the result frame's height to its base height plus a non-negative extra and keeps the width.
 * It also exposes the nickname node as a layout anchor.
 */
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// 競賽分組結算的成績框（img_OverBackground1）：暱稱節點是情報塊的頂部錨點，框高 = 基本高 + 額外高。
    /// </summary>
    public class ClubRaceGroupResultFractionModule : MonoBehaviour
    {
        [SerializeField] private RectTransform _nickName;
        [SerializeField] private float _overBackgroundBaseHeight;

        public RectTransform NickNameRect => _nickName;

        /// <summary>未設定時取框的原始高度</summary>
        public float OverBackgroundBaseHeight
        {
            get
            {
                // A zero or negative serialized value is replaced once by the frame's current
                // height, and later calls reuse that captured base even after the frame has grown.
                if (_overBackgroundBaseHeight <= 0f && transform is RectTransform rect)
                    _overBackgroundBaseHeight = rect.sizeDelta.y;
                return _overBackgroundBaseHeight;
            }
        }

        public void SetOverBackgroundExtraHeight(float extra)
        {
            if (!(transform is RectTransform rect)) return;
            // A negative extra is clamped to 0: with base 200, extra -30 gives 200 and extra 50
            // gives 250.
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, OverBackgroundBaseHeight + Mathf.Max(0f, extra));
        }
    }
}
