using System;
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// 螢幕尺寸資訊：設計解析度、平板版面路徑、異常視窗（橫向小視窗/試玩）判斷。
    /// </summary>
    public static class ScreenMetrics
    {
        /// <summary>設計解析度（直式 1080x1920）</summary>
        public static readonly Vector2 Design = new Vector2(1080f, 1920f);

        /// <summary>平板走等比放大的版面路徑</summary>
        public static bool UseTabletLayoutPath = true;

        /// <summary>螢幕尺寸變更（Poll 偵測到時觸發）</summary>
        public static event Action OnChanged;

        static int _width;
        static int _height;

        /// <summary>
        /// 視窗比設計比例還寬（橫向視窗、桌面小視窗）時為異常視窗，需加黑邊
        /// </summary>
        public static bool IsAbnormalWindow => Screen.height <= 0 || (float)Screen.width / Screen.height > Design.x / Design.y * 1.5f;

        /// <summary>
        /// 每幀呼叫；尺寸變了回傳 true 並觸發 OnChanged
        /// </summary>
        public static bool Poll()
        {
            if (Screen.width == _width && Screen.height == _height) return false;
            _width = Screen.width;
            _height = Screen.height;
            OnChanged?.Invoke();
            return true;
        }
    }
}
