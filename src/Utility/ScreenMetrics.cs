/*
 * Static screen helpers for UI code. Poll caches the last width and height and raises OnChanged
 * when either differs. GetCanvasSize and GetSafeFrame turn pixels into canvas units by dividing by
 * the factor a CanvasScaler would apply. GetSafeFrame then shifts Screen.safeArea so the canvas
 * centre is the origin.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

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
            // The cache starts at 0x0, so the first Poll on a real screen reports a change and
            // fires OnChanged.
            if (Screen.width == _width && Screen.height == _height) return false;
            _width = Screen.width;
            _height = Screen.height;
            OnChanged?.Invoke();
            return true;
        }

        /// <summary>
        /// 畫布大小（畫布單位）：依 CanvasScaler 的縮放（ScaleWithScreenSize 依寬高比例混合）；無 scaler 時為螢幕像素
        /// </summary>
        public static Vector2 GetCanvasSize(CanvasScaler scaler)
        {
            return new Vector2(Screen.width, Screen.height) / ScaleFactor(scaler);
        }

        /// <summary>
        /// 安全區的左下與右上角（畫布單位，原點在畫布中心），各向內縮 offset
        /// </summary>
        public static void GetSafeFrame(CanvasScaler scaler, Vector2 offset, out Vector2 safeBottomLeft, out Vector2 safeTopRight)
        {
            float k = 1f / ScaleFactor(scaler);
            var half = GetCanvasSize(scaler) * 0.5f;
            var area = Screen.safeArea;
            // Example: a 1080x1920 screen with factor 1 and safeArea yMin 100 gives a bottom edge
            // of 100 - 960 + offset.y = -860 + offset.y; offset moves both corners inward.
            safeBottomLeft = new Vector2(area.xMin * k - half.x + offset.x, area.yMin * k - half.y + offset.y);
            safeTopRight = new Vector2(area.xMax * k - half.x - offset.x, area.yMax * k - half.y - offset.y);
        }

        static float ScaleFactor(CanvasScaler scaler)
        {
            // Falls back to 1 with no scaler or a zero-size screen, which also keeps the
            // logarithms below defined.
            if (scaler == null || Screen.width <= 0 || Screen.height <= 0) return 1f;
            if (scaler.uiScaleMode != CanvasScaler.ScaleMode.ScaleWithScreenSize) return scaler.scaleFactor;
            // Blends the width and height ratios in log2 space. A screen twice the reference width
            // and equal in height, with match 0.5, gives 2^0.5 ≈ 1.414.
            float w = Mathf.Log(Screen.width / scaler.referenceResolution.x, 2f);
            float h = Mathf.Log(Screen.height / scaler.referenceResolution.y, 2f);
            return Mathf.Pow(2f, Mathf.Lerp(w, h, scaler.matchWidthOrHeight));
        }
    }
}
